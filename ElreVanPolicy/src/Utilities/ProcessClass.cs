/*
 * Starts the program directly rather than through the shell, waits up to the timeout, kills it if
 * it is still running, then waits for it to end and returns its exit code.
 */
using System;
using System.Diagnostics;

namespace ElreVan.Policy.Utilities
{
    public class ProcessClass
    {
        /// <summary>
        /// Runs the program and returns its exit code; a program still running after the timeout
        /// is killed.
        /// </summary>
        public static int Execute(string program, string arguments, TimeSpan timeout, bool runInteractively)
        {
            Tracer.LogEntrace(program, arguments, timeout, runInteractively);
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = !runInteractively;

            int exitCode;
            using (Process process = Process.Start(startInfo))
            {
                if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                    process.Kill();
                // Kill does not wait for the process to end, and reading ExitCode before it has
                // exited throws, so this wait is needed after a kill.
                process.WaitForExit();
                exitCode = process.ExitCode;
            }

            Tracer.LogExit(exitCode);
            return exitCode;
        }
    }
}

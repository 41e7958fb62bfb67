using System;
using System.Diagnostics;
using System.Threading;
using ElreVan.Policy.Utilities;

namespace ElreVan.Policy.Client
{
    class Program
    {
        // The main entry point for the application.
        static void Main(string[] args)
        {
            // The log path and registry key are passed unexpanded; Tracer is left to resolve
            // %temp%.
            Tracer.InitializeTracing(@"%temp%\MassDeployClient.log", @"Software\ElreVanTechnologies\MassDeployer\Client");
            Tracer.LogEntrace(args);
            try
            {
                // With no argument nothing runs, so only a caller that passes a mode starts policy
                // processing.
                if (args.Length > 0)
                {
                    bool shouldQuit = false;
                    if (IsProcessAlreadyRunning())
                    {

                        Tracer.Log("Waiting for the other instance to stop....");
                        // Waits a fixed five minutes once, not a loop; only an earlier instance
                        // still running then makes this one quit.
                        System.Threading.Thread.Sleep(new TimeSpan(0, 5, 0));
                        if (IsProcessAlreadyRunning())
                        {
                            // the other instance of thsi process taking long time - it may not be that 
                            // long time but this instance is waiting for the other instance to finish.
                            // so its ok to end this process.
                            Tracer.Log("The other instance of the process takes more than 5 min...Quiting this process");
                            shouldQuit = true;
                        }
                    }
                    if (!shouldQuit)
                    {
                        // An unknown mode argument is ignored silently.
                        if (args[0].Equals("Refresh", StringComparison.InvariantCultureIgnoreCase))
                            Agent.EntryPoint(PolicyMode.Refresh);
                        else if (args[0].Equals("Logon", StringComparison.InvariantCultureIgnoreCase))
                            Agent.EntryPoint(PolicyMode.Logon);
                        else if (args[0].Equals("Startup", StringComparison.InvariantCultureIgnoreCase))
                            Agent.EntryPoint(PolicyMode.Startup);
                    }
                }
                else
                {
                    //some problem here is group policy reapplycation was initiated from client application... just skip this and let group policy call this 
                    //application . so don't give this message.
                    Tracer.Log("argument length 0");
                }
            }
            catch (Exception e)
            {
                // Any exception from processing is only logged, so the process always exits
                // normally.
                Tracer.LogException(e);
            }
            Tracer.LogExit();
        }

        public static bool IsProcessAlreadyRunning()
        {
            bool isAlreadyExist = false;
            Tracer.LogEntrace();
            Process current = Process.GetCurrentProcess();
            // Matching by process name, only an instance started before this one counts, so of two
            // instances started together the later one waits; any unrelated process with the same
            // name also counts.
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            foreach (Process process in processes)
            {
                if (process.StartTime < current.StartTime || (process.StartTime == current.StartTime && process.Id < current.Id))
                    isAlreadyExist = true;
            }
          
            Tracer.LogExit(isAlreadyExist);
            return isAlreadyExist;
        }
    }
}

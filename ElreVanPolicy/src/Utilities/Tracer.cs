/*
 * Writes indented call traces through System.Diagnostics.Trace. The two-argument InitializeTracing
 * reads a Debug value under an HKEY_LOCAL_MACHINE subkey and opens the file listener only when
 * that value is 1. The one-argument overload opens the listener unconditionally. LogEntrace and
 * LogExit bracket a method by raising and lowering a shared indent counter, so each entry needs a
 * matching exit for later lines to line up. Every line goes through Log(StackTrace, string), which
 * swallows errors other than null-reference and SEH exceptions.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace ElreVan.Policy.Utilities
{
    public static class Tracer
    {
        public static readonly TraceSwitch Switch;
        private const string DebugLevelRegValue = "Debug";

        static Tracer()
        {
            Switch = new TraceSwitch("MassDeployerLogging", "MassDeployer Log");
        }

        /// <summary>
        /// Calling this twice adds a second listener, and every trace line is then written twice.
        /// </summary>
        public static void InitializeTracing(string logFileLocation)
        {
            //by enabling auto flush, the trace statements will get flushed to the buffers as soon as the call is made - helpful in error cases
            try
            {
                string finalLogFilePath = System.Environment.ExpandEnvironmentVariables(logFileLocation);
                // Ensure that direcotry was created in a case when we run under admin context.
                Directory.CreateDirectory(Path.GetDirectoryName(finalLogFilePath));
                // FileShare.ReadWrite lets other processes open the file while it is held. The
                // small buffers, together with AutoFlush, push each line to disk promptly.
                FileStream fs = new FileStream(finalLogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, 8);
                StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.Unicode, 8);
                TextWriterTraceListener tr = new TextWriterTraceListener(sw);
                Trace.Listeners.Add(tr);
            }
            catch (Exception e)
            {
                // A failure to open the log is only traced, so tracing goes on without a file.
                // Only null-reference and SEH exceptions propagate.
                Trace.WriteLine("******An exception occurred in Dbg..cctor() while opening the log file:");
                Trace.WriteLine(e.GetType().ToString());
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                if (e is NullReferenceException ||
                    e is System.Runtime.InteropServices.SEHException)
                    throw;
            }

            System.Diagnostics.Trace.AutoFlush = true;
        }
        /// <summary>
        /// A missing key or value leaves the level at 0, so no file listener is added. The value is
        /// cast straight to int, so it must be a DWORD; any other type throws InvalidCastException,
        /// which the catch turns into level 0.
        /// </summary>
        public static void InitializeTracing(string logFileLocation, string regSubKey)
        {
            //read the registry key to decide the trace level
            int debuggingLevel = 0;

            //access the registry key         
            try
            {
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regSubKey);
                if (rKey != null)
                {
                    Object id = rKey.GetValue(DebugLevelRegValue);
                    if (id != null)
                    {
                        debuggingLevel = (int)id;
                    }
                    rKey.Close();
                }
            }
            catch (Exception e)
            {
                debuggingLevel = 0;
                System.Diagnostics.Trace.WriteLine("******An exception occurred in Logger..cctor() while accessing the registry:");
                System.Diagnostics.Trace.WriteLine(e.GetType().ToString());
                System.Diagnostics.Trace.WriteLine(e.Message);
                System.Diagnostics.Trace.WriteLine(e.StackTrace);
                if (e is NullReferenceException ||
                    e is System.Runtime.InteropServices.SEHException)
                    throw;
            }

            if (debuggingLevel == 1)
            {
                Tracer.InitializeTracing(logFileLocation);
            }
        }

        /// <summary>
        /// A single counter shared by all threads. It sets the extra indentation that IndentString
        /// adds to each line.
        /// </summary>
        private static int indent = 0;

        /// <summary>
        /// Each line is pid:tid:time, then the indentation, then the calling method's signature, a
        /// colon and the message. For example: 1234:5:14:03:07    Boolean
        /// Execute():&gt;&gt;&gt;&gt;&gt;. The "T" format with invariant info gives HH:mm:ss.
        /// </summary>
        internal static void Log(StackTrace st, string msg)
        {
            try
            {
                Trace.WriteLine(
                    Process.GetCurrentProcess().Id + ":" +
                    System.Threading.Thread.CurrentThread.ManagedThreadId + ":" +
                    System.DateTime.Now.ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo) +
                    IndentString() +
                    (st != null ? st.GetFrame(0).GetMethod().ToString() : null) + ":" +
                    msg);
            }
            catch (Exception e)
            {
                // Make sure that we rethrow severe errors
                if (e is NullReferenceException ||
                    e is System.Runtime.InteropServices.SEHException)
                    throw;
            }
        }

        /// <summary>
        /// StackFrame(1) names the method that called LogException rather than LogException itself.
        /// </summary>
        public static void LogException(Exception e)
        {
            try
            {
                Log(new StackTrace(new StackFrame(1)), "******The following exception occured:");

                Trace.WriteLine("*******Message    : " + e.Message);
                Trace.WriteLine("*******StackTrace : ");
                Trace.WriteLine(e.StackTrace);
            }
            catch (Exception error)
            {
                // Make sure that we rethrow severe errors
                if (error is NullReferenceException ||
                    error is System.Runtime.InteropServices.SEHException)
                    throw;
            }
        }

        /// <summary>
        /// message is a composite format string, and a null message is ignored. An unescaped brace
        /// makes string.Format throw here, before the guarded write in Log.
        /// </summary>
        public static void Log(string message, params object[] arguments)
        {
            if (message == null)
                return;

            Log(new StackTrace(new StackFrame(1)), string.Format(message, arguments));
        }

        /// <summary>
        /// Null arguments are skipped, but their array slots stay at the end and string.Join
        /// renders them as empty. So LogEntrace("a", null, "b") logs &gt;&gt;&gt;&gt;&gt;a,b with a
        /// trailing comma.
        /// </summary>
        public static void LogEntrace(params object[] arguments)
        {
            string[] aStringArgs = new string[arguments.Length];
            int counter = 0;
            foreach (object arg in arguments)
            {
                if (arg != null)
                    aStringArgs[counter++] = arg.ToString();
            }
            Log(new StackTrace(new StackFrame(1)), ">>>>>" + string.Join(",", aStringArgs));
            indent++;
        }

        /// <summary>
        /// The indent is decremented before writing, so the exit line shares its entry line's
        /// indentation. Null arguments are handled as in LogEntrace.
        /// </summary>
        public static void LogExit(params object[] arguments)
        {
            indent--;
            string[] aStringArgs = new string[arguments.Length];
            int counter = 0;
            foreach (object arg in arguments)
            {
                if (arg != null)
                    aStringArgs[counter++] = arg.ToString();
            }
            Log(new StackTrace(new StackFrame(1)), "<<<<<" + string.Join(",", aStringArgs));
        }

        /// <summary>
        /// Always at least two spaces: indent 0 gives two spaces and indent 2 gives six.
        /// </summary>
        private static string IndentString()
        {
            string space = "  ";
            for (int i = 0; i < indent; i++)
                space += "  ";
            return space;
        }
    }
}

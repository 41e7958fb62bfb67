/*
 * Finds the interactive user's Terminal Services session and reads its details through wtsapi32
 * and kernel32 calls. The chosen session is the one that owns the most recently started explorer
 * process. GetUserToken asks for that session's user token, and the GetSession helpers read string
 * properties such as the user name, domain and window station name. Each Win32 failure is turned
 * into a Win32Exception built from the last error code.
 */
using System;
using System.Runtime.InteropServices;
using ElreVan.Policy.Utilities;
using System.ComponentModel;
using System.Diagnostics;

namespace ElreVan.Policy.Utilities
{
    public class WTSWrapper
    {
        /// <summary>
        /// Declaration order gives the numeric values passed to WTSQuerySessionInformation,
        /// starting with 0 for WTSInitialProgram. Entries must not be reordered, and none may be
        /// inserted.
        /// </summary>
        public enum WTSInfoClass
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames
        }

        #region WTS API Wrapper Functions

        [DllImport("Wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTSInfoClass wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("Kernel32.dll")]
        public static extern int WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Releases the buffers that WTSQuerySessionInformation allocates.
        /// </summary>
        [DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = false)]
        public static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// The returned token handle belongs to the caller, which must close it when finished.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern int WTSQueryUserToken(int sessionId, out IntPtr Token);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ProcessIdToSessionId(int dwProcessId, out int pSessionId);
        #endregion

        /// <summary>
        /// Throws when no explorer process exists. Otherwise it returns the session of the newest
        /// one, so when several users are logged on, the last to start a shell wins.
        /// </summary>
        public static int GetExplorerSessionId()
        {
            Tracer.LogEntrace();

            Process[] processes = Process.GetProcessesByName("explorer");

            int sessionId = 0;

            if (processes.Length > 0)
            {
                //use the most recently started explorer process
                Process explorerProcess = processes[0];
                foreach (Process p in processes)
                {
                    // A negative result means the current pick started earlier than p, so p
                    // replaces it. On a tie, the earlier array entry is kept.
                    if (DateTime.Compare(explorerProcess.StartTime, p.StartTime) < 0)
                    {
                        explorerProcess = p;
                    }
                }

                // ProcessIdToSessionId returns zero on failure and sets the error code read here.
                if (ProcessIdToSessionId(explorerProcess.Id, out sessionId) == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            else
            {
                throw new Exception("No Users Logged On");
            }

            Tracer.LogExit(sessionId);

            return sessionId;
        }

        public static string GetSessionDomainName(int sessionId)
        {
            Tracer.LogEntrace(sessionId);
            string domainName = GetSessionProperty(sessionId, WTSInfoClass.WTSDomainName);
            Tracer.LogExit(domainName);
            return domainName;
        }

        public static string GetSessionUserName(int sessionId)
        {
            Tracer.LogEntrace(sessionId);
            string userName = GetSessionProperty(sessionId, WTSInfoClass.WTSUserName);
            Tracer.LogExit(userName);
            return userName;
        }

        public static string GetSessionStationName(int sessionId)
        {
            Tracer.LogEntrace(sessionId);
            string stationName = GetSessionProperty(sessionId, WTSInfoClass.WTSWinStationName);
            Tracer.LogExit(stationName);
            return stationName;
        }

        /// <summary>
        /// IntPtr.Zero as the server handle targets the local machine. The default ANSI character
        /// set binds the ANSI form of the API, which matches PtrToStringAnsi.
        /// </summary>
        public static string GetSessionProperty(int sessionId, WTSInfoClass property)
        {
            Tracer.LogEntrace(sessionId, property);
            IntPtr buffer = IntPtr.Zero;
            uint srcLen;

            //Gets the properties; a session that does not exist or has ended fails here
            if (!WTSQuerySessionInformation(IntPtr.Zero, sessionId, property, out buffer, out srcLen))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // The text is copied into a managed string before WTSFreeMemory releases the native
            // buffer, because reading it after the free would touch released memory.
            string sessionProperty = Marshal.PtrToStringAnsi(buffer);
            WTSFreeMemory(buffer);
            buffer = IntPtr.Zero;

            Tracer.LogExit(sessionProperty);
            return sessionProperty;
        }

        //gets the token for the user session corresponding to the shell explorer.exe 
        //if user is not logged in, throws an exception
        public static IntPtr GetUserToken()
        {
            IntPtr token = IntPtr.Zero;

            Tracer.LogEntrace();

            int sessionId = GetExplorerSessionId();

            // A zero return means failure, for example when the caller lacks the required
            // privilege or the session has no logged-on user.
            if (WTSQueryUserToken(sessionId, out token) == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            Tracer.LogExit();

            return token;
        }

    }
}

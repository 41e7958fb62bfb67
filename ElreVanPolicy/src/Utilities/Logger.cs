/*
 * Writes a message to the Windows event log under the fixed source name in EventLogAppName, using
 * the given entry type.
 */
using System.Diagnostics;

namespace ElreVan.Policy.Utilities
{
    public class Logger
    {
        private static string EventLogAppName = "MassDeployer";
        public static void Log(string message, EventLogEntryType eventLogEntryType)
        {
            EventLog.WriteEntry(EventLogAppName, message, eventLogEntryType);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ElreVan.Policy.Utilities;

namespace ElreVan.Policy
{
    /// <summary>
    /// One package file: a Package element holding its Schedule and its DeployCommands and
    /// CleanupCommands, each a list of Command elements.
    /// </summary>
    public class PackageCore
    {
        private Schedule packageSchedule = new Schedule();
        private List<Command> deployCommands = new List<Command>();
        private List<Command> cleanupCommands = new List<Command>();

        public void LoadXml(string filePath)
        {
            Tracer.LogEntrace(filePath);
            XmlDocument doc = XmlWrapper.Load(filePath);

            XmlElement packageNode = doc.DocumentElement;
            packageSchedule = Schedule.LoadXml((XmlElement)packageNode.GetElementsByTagName("Schedule").Item(0));
            deployCommands = LoadCommands((XmlElement)packageNode.GetElementsByTagName("DeployCommands").Item(0));
            cleanupCommands = LoadCommands((XmlElement)packageNode.GetElementsByTagName("CleanupCommands").Item(0));
            Tracer.LogExit();
        }

        private static List<Command> LoadCommands(XmlElement commandsNode)
        {
            List<Command> commands = new List<Command>();
            foreach (XmlElement commandNode in commandsNode.GetElementsByTagName("Command"))
            {
                commands.Add(Command.LoadXml(commandNode));
            }
            return commands;
        }

        /// <summary>
        /// The network condition of the schedule type comes first; then any chosen occasion that
        /// holds now makes the package run.
        /// </summary>
        public bool ShouldRunNow(PolicyMode mode, bool isDomainReachable)
        {
            Tracer.LogEntrace(mode, isDomainReachable);
            ScheduleType type = packageSchedule.MyScheduleType;
            bool networkAllows = isDomainReachable
                ? type != ScheduleType.RunOnlyIfNetworkNotReachable
                : type == ScheduleType.RunOnlyIfNetworkNotReachable || packageSchedule.RunEvenIfNetworkNotReachable;

            bool result = networkAllows
                && ((packageSchedule.StartupOrLogon && (mode == PolicyMode.Startup || mode == PolicyMode.Logon))
                    || (packageSchedule.RefreshCycle && mode == PolicyMode.Refresh)
                    || (packageSchedule.IsTimeSelected && Schedule.IsDateTimeDiffWithIn45Mins(DateTime.Now, packageSchedule.Time)));

            Tracer.LogExit(result);
            return result;
        }

        public bool ExecuteDeploy()
        {
            return ExecuteCommands(deployCommands);
        }

        public bool ExecuteCleanup()
        {
            return ExecuteCommands(cleanupCommands);
        }

        /// <summary>
        /// Runs the commands in order and stops after one whose ShouldProceed is false; true when
        /// every command that ran succeeded.
        /// </summary>
        private static bool ExecuteCommands(List<Command> commands)
        {
            Tracer.LogEntrace(commands.Count);
            bool result = true;
            foreach (Command command in commands)
            {
                if (!command.Execute())
                    result = false;
                if (!command.ShouldProceed())
                    break;
            }
            Tracer.LogExit(result);
            return result;
        }

        public bool ShouldRunAgain(bool ranNow, bool succeeded)
        {
            Tracer.LogEntrace(ranNow, succeeded);
            bool result = true;
            if (packageSchedule.MyScheduleType == ScheduleType.RunOnce)
                result = !ranNow;
            else if (packageSchedule.MyScheduleType == ScheduleType.RunUntilSuccess)
                result = !succeeded;
            Tracer.LogExit(result);
            return result;
        }

        /// <summary>
        /// True when it ran now, or when a later pass can still run it.
        /// </summary>
        public bool ShouldRegisterForSchedule(bool ranNow)
        {
            Tracer.LogEntrace(ranNow);
            bool result = ranNow || packageSchedule.StartupOrLogon || packageSchedule.RefreshCycle
                || packageSchedule.IsTimeSelected
                || packageSchedule.MyScheduleType == ScheduleType.RunOnlyIfNetworkNotReachable;
            Tracer.LogExit(result);
            return result;
        }

        /// <summary>
        /// Copies the package file into the cache folder of the computer (empty userSid) or user,
        /// so scheduled and out-of-scope passes can read it offline.
        /// </summary>
        public void Cache(string userSid, string packageFilePath)
        {
            Tracer.LogEntrace(userSid, packageFilePath);
            string cachePath = Packages.GetCachePath(userSid);
            Directory.CreateDirectory(cachePath);
            File.Copy(packageFilePath, Path.Combine(cachePath, Path.GetFileName(packageFilePath)), true);
            Tracer.LogExit();
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Xml;
using ElreVan.Policy;
using ElreVan.Policy.Client;
using Microsoft.Win32;
using Xunit;

// The client works on process-wide state (environment, working folder, registry, share).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElreVan.Tests
{
    /// <summary>
    /// One test's domain evtest.local: its directory (an LDIF file), its SYSVOL share at
    /// /evtest.local/sysvol/evtest.local/policies/MassDeployer and a working folder; the client's
    /// registry keys and the share are removed before and after.
    /// </summary>
    public class TestDomain : IDisposable
    {
        public const string DomainFolder = "Domain_DC=evtest,DC=local";
        public const string RndFolder = "OU_OU=rnd,DC=evtest,DC=local";
        public const string ShareRoot = "/evtest.local/sysvol/evtest.local/policies/MassDeployer";
        public const string ClientKey = @"Software\ElreVanTechnologies\MassDeployer\Client";
        public readonly string WorkFolder = Path.Combine(Path.GetTempPath(), "evtest-" + Guid.NewGuid());
        public readonly string DirectoryFile;

        /// <summary>
        /// The domain holds OU rnd with PC1 and group Developers, user Alice, and the domain
        /// controller named like this machine.
        /// </summary>
        public TestDomain(string computerName = "PC1")
        {
            Clean();
            Directory.CreateDirectory(WorkFolder);
            Environment.CurrentDirectory = WorkFolder;
            DirectoryFile = Path.Combine(WorkFolder, "directory.ldif");
            File.WriteAllText(DirectoryFile,
                Entry("DC=evtest,DC=local", "domain", "domainDNS")
                + Entry("OU=rnd,DC=evtest,DC=local", "organizationalUnit", "organizationalUnit")
                + Entry("CN=PC1,OU=rnd,DC=evtest,DC=local", "computer", "computer")
                + Entry("CN=Developers,OU=rnd,DC=evtest,DC=local", "group", "group")
                + Entry("CN=Alice,OU=rnd,DC=evtest,DC=local", "person", "user")
                + Entry("OU=Domain Controllers,DC=evtest,DC=local", "organizationalUnit", "organizationalUnit")
                + Entry("CN=" + Environment.MachineName + ",OU=Domain Controllers,DC=evtest,DC=local", "computer", "computer"));
            Environment.SetEnvironmentVariable("MASSDEPLOYER_DIRECTORY", DirectoryFile);
            Environment.SetEnvironmentVariable("COMPUTERNAME", computerName);
        }

        private static string Entry(string dn, string category, string schemaClass)
        {
            return "dn: " + dn + "\nobjectClass: top\nobjectClass: " + schemaClass + "\nobjectCategory: " + category + "\n\n";
        }

        public static Command Shell(string script, string successCode = "0", bool quitOnFailure = false)
        {
            Command command = new Command();
            command.Executer = "/bin/sh";
            command.Arguments = "-c \"" + script + "\"";
            command.FileOrFolderPath = "";
            command.CopyTo = "";
            command.SuccessCode = successCode;
            command.QuitOnFailure = quitOnFailure;
            return command;
        }

        public static Schedule NewSchedule(ScheduleType type, bool startupOrLogon = true, bool refreshCycle = false)
        {
            Schedule schedule = new Schedule();
            schedule.MyScheduleType = type;
            schedule.StartupOrLogon = startupOrLogon;
            schedule.RefreshCycle = refreshCycle;
            return schedule;
        }

        /// <summary>
        /// Writes a package file whose deploy command logs "name" and whose cleanup logs
        /// "name removed" to ran.log in the working folder, and lists it in Packages.xml, under a
        /// new GUID unless one is given.
        /// </summary>
        public Guid AddPackage(string targetFolder, string name, Schedule schedule, string deployScript = null, Guid guid = default(Guid))
        {
            string folder = Path.Combine(ShareRoot, targetFolder, "Computer");
            Directory.CreateDirectory(folder);
            if (guid == Guid.Empty)
                guid = Guid.NewGuid();
            WritePackageFile(Path.Combine(folder, guid + ".xml"), schedule,
                new[] { Shell(deployScript ?? "echo " + name + " >> ran.log") }, new[] { Shell("echo " + name + " removed >> ran.log") });
            Packages packages = new Packages(Path.Combine(folder, "Packages.xml"));
            packages.PackageInfos.Add(guid, new PackageInfo(name, guid, 1));
            packages.Save();
            return guid;
        }

        public static void WritePackageFile(string path, Schedule schedule, Command[] deploy, Command[] cleanup)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement package = doc.CreateElement("Package");
            doc.AppendChild(package);
            package.AppendChild(schedule.GetXmlElement(doc));
            foreach (var list in new[] { Tuple.Create("DeployCommands", deploy), Tuple.Create("CleanupCommands", cleanup) })
            {
                XmlElement commands = doc.CreateElement(list.Item1);
                foreach (Command command in list.Item2)
                    commands.AppendChild(command.GetXmlElement(doc));
                package.AppendChild(commands);
            }
            doc.Save(path);
        }

        /// <summary>
        /// How many times the line was logged to ran.log.
        /// </summary>
        public int Ran(string line)
        {
            string log = Path.Combine(WorkFolder, "ran.log");
            return File.Exists(log) ? File.ReadAllLines(log).Count(l => l.Trim() == line) : 0;
        }

        public static bool KeyExists(string subKey)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
                return key != null;
        }

        public static string CacheFile(Guid guid)
        {
            return Path.Combine(Packages.GetCachePath(string.Empty), guid + ".xml");
        }

        /// <summary>
        /// Starts the client as the domain's scripts do, through its entry point.
        /// </summary>
        public static void Run(params string[] args)
        {
            typeof(Agent).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        private static void Clean()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ClientKey, false);
            if (Directory.Exists("/evtest.local"))
                Directory.Delete("/evtest.local", true);
        }

        public void Dispose()
        {
            Clean();
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(WorkFolder, true);
        }
    }
}

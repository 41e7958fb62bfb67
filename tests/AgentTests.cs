/*
 * Runs the policy client end to end: each test puts packages with chosen schedules into target
 * folders on the share, starts the client with a mode argument such as Startup, Logon or Refresh,
 * and then checks how often each package's commands ran and what the client left under the
 * registry cache key and in the cache folder. xUnit creates a new instance of the class for each
 * test, so each test gets its own TestDomain, released again in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ElreVan.Policy;
using ElreVan.Policy.Client;
using Microsoft.Win32;
using Xunit;

namespace ElreVan.Tests
{
    /// <summary>
    /// The client's jobs, each started as the domain's scripts start it, on PC1 in OU rnd.
    /// </summary>
    public class AgentTests : IDisposable
    {
        /// <summary>
        /// The key under which the tests expect the client to record package lists, AppliedHistory
        /// and Schedule entries.
        /// </summary>
        private const string CacheKey = TestDomain.ClientKey + @"\Cache";
        private readonly TestDomain domain = new TestDomain();

        public void Dispose()
        {
            domain.Dispose();
        }

        [Fact]
        public void Startup_applies_the_domain_and_OU_packages_once_and_records_them()
        {
            Guid domainPackage = domain.AddPackage(TestDomain.DomainFolder, "domain", TestDomain.NewSchedule(ScheduleType.RunOnce));
            domain.AddPackage(TestDomain.RndFolder, "rnd", TestDomain.NewSchedule(ScheduleType.RunOnce));
            domain.AddPackage("OU_OU=sales,DC=evtest,DC=local", "sales", TestDomain.NewSchedule(ScheduleType.RunOnce));

            // Two startups: the RunOnce packages must not run a second time, and the sales package
            // sits in an OU that PC1 is not in, so it never runs.
            TestDomain.Run("Startup");
            TestDomain.Run("Startup");

            Assert.Equal(new[] { 1, 1, 0 }, new[] { domain.Ran("domain"), domain.Ran("rnd"), domain.Ran("sales") });
            // Both the domain folder's list and the package's own entry are expected to carry
            // Version 1 under the cache key.
            using (RegistryKey list = Registry.LocalMachine.OpenSubKey(CacheKey + @"\" + TestDomain.DomainFolder))
            {
                Assert.Equal(1, list.GetValue("Version"));
                Assert.Equal(1, list.OpenSubKey(domainPackage.ToString()).GetValue("Version"));
            }
            Assert.True(TestDomain.KeyExists(CacheKey + @"\AppliedHistory\" + domainPackage));
            Assert.True(File.Exists(TestDomain.CacheFile(domainPackage)));
        }

        [Fact]
        public void Refresh_runs_refresh_packages_and_leaves_startup_ones_scheduled_for_the_next_startup()
        {
            domain.AddPackage(TestDomain.DomainFolder, "refresh", TestDomain.NewSchedule(ScheduleType.RunOnce, false, true));
            Guid startup = domain.AddPackage(TestDomain.DomainFolder, "startup", TestDomain.NewSchedule(ScheduleType.RunOnce, true, false));

            // The refresh pass runs only the package named refresh; the other stays registered
            // under Schedule until a Startup pass runs it and removes that entry.
            TestDomain.Run("Refresh");
            Assert.Equal(new[] { 1, 0 }, new[] { domain.Ran("refresh"), domain.Ran("startup") });
            Assert.True(TestDomain.KeyExists(CacheKey + @"\Schedule\" + startup));

            TestDomain.Run("Startup");
            Assert.Equal(new[] { 1, 1 }, new[] { domain.Ran("refresh"), domain.Ran("startup") });
            Assert.False(TestDomain.KeyExists(CacheKey + @"\Schedule\" + startup));
        }

        [Fact]
        public void Logon_without_a_user_session_applies_the_computer_policy()
        {
            domain.AddPackage(TestDomain.RndFolder, "rnd", TestDomain.NewSchedule(ScheduleType.RunOnce));
            // Logon is started with no user session here, yet the computer's OU package still
            // runs.
            TestDomain.Run("Logon");
            Assert.Equal(1, domain.Ran("rnd"));
        }

        [Fact]
        public void Scheduled_packages_run_by_their_type_and_time()
        {
            domain.AddPackage(TestDomain.DomainFolder, "regularly", TestDomain.NewSchedule(ScheduleType.RunRegularly));
            // The command fails on its first run, creating the succeed marker and exiting 1, then
            // succeeds; RunUntilSuccess therefore runs it twice in three startups, while
            // RunRegularly runs on all three.
            domain.AddPackage(TestDomain.DomainFolder, "until", TestDomain.NewSchedule(ScheduleType.RunUntilSuccess),
                "echo until >> ran.log; [ -f succeed ] || { touch succeed; exit 1; }");
            // Timed RunOnce packages with no other occasion: the test expects one due in 10
            // minutes to count as now and run once, and one due in 120 minutes never to run.
            foreach (int minutes in new[] { 10, 120 })
            {
                Schedule timed = TestDomain.NewSchedule(ScheduleType.RunOnce, false, false);
                timed.IsTimeSelected = true;
                timed.Time = DateTime.Now.AddMinutes(minutes);
                domain.AddPackage(TestDomain.DomainFolder, "in" + minutes, timed);
            }

            TestDomain.Run("Startup");
            TestDomain.Run("Startup");
            TestDomain.Run("Startup");

            Assert.Equal(3, domain.Ran("regularly"));
            Assert.Equal(2, domain.Ran("until"));
            Assert.Equal(new[] { 1, 0 }, new[] { domain.Ran("in10"), domain.Ran("in120") });
        }

        [Fact]
        public void Without_the_domain_only_cached_packages_meant_for_it_run()
        {
            domain.AddPackage(TestDomain.DomainFolder, "online", TestDomain.NewSchedule(ScheduleType.RunRegularly));
            domain.AddPackage(TestDomain.DomainFolder, "offline", TestDomain.NewSchedule(ScheduleType.RunOnlyIfNetworkNotReachable));
            Schedule anyway = TestDomain.NewSchedule(ScheduleType.RunRegularly);
            anyway.RunEvenIfNetworkNotReachable = true;
            domain.AddPackage(TestDomain.DomainFolder, "anyway", anyway);
            // With the directory readable the domain counts as reachable, so ShouldRunNow holds
            // back the RunOnlyIfNetworkNotReachable package while the other two run.
            TestDomain.Run("Startup");
            Assert.Equal(new[] { 1, 0, 1 }, new[] { domain.Ran("online"), domain.Ran("offline"), domain.Ran("anyway") });

            domain.AddPackage(TestDomain.DomainFolder, "new", TestDomain.NewSchedule(ScheduleType.RunOnce));
            // With the variable cleared, reading the directory throws, so this pass has no domain
            // and works from the cache: offline and anyway run, online doesn't, and new, never
            // cached, can't run.
            Environment.SetEnvironmentVariable("MASSDEPLOYER_DIRECTORY", null);
            TestDomain.Run("Startup");

            Assert.Equal(new[] { 1, 1, 2, 0 }, new[] { domain.Ran("online"), domain.Ran("offline"), domain.Ran("anyway"), domain.Ran("new") });
        }

        [Fact]
        public void On_the_domain_controller_its_own_folder_is_searched_instead_of_the_groups()
        {
            // COMPUTERNAME is set so that the computer lookup matches the entry named after this
            // machine in OU Domain Controllers; the group folder is expected to be skipped there.
            Environment.SetEnvironmentVariable("COMPUTERNAME", Environment.MachineName);
            string controller = "Computer_CN=" + Environment.MachineName + ",OU=Domain Controllers,DC=evtest,DC=local";
            domain.AddPackage(Path.Combine(TestDomain.DomainFolder, controller), "own", TestDomain.NewSchedule(ScheduleType.RunOnce));
            domain.AddPackage(Path.Combine(TestDomain.DomainFolder, "Group_CN=Developers,OU=rnd,DC=evtest,DC=local"), "group",
                TestDomain.NewSchedule(ScheduleType.RunOnce));

            TestDomain.Run("Startup");

            Assert.Equal(new[] { 1, 0 }, new[] { domain.Ran("own"), domain.Ran("group") });
        }

        [Fact]
        public void A_package_dropped_from_the_list_is_cleaned_up_and_forgotten()
        {
            Guid kept = domain.AddPackage(TestDomain.DomainFolder, "kept", TestDomain.NewSchedule(ScheduleType.RunOnce));
            Guid first = domain.AddPackage(TestDomain.DomainFolder, "first", TestDomain.NewSchedule(ScheduleType.RunOnce));
            Guid second = domain.AddPackage(TestDomain.DomainFolder, "second", TestDomain.NewSchedule(ScheduleType.RunOnce));
            // Listed for OU rnd too, the kept package counts once.
            domain.AddPackage(TestDomain.RndFolder, "kept", TestDomain.NewSchedule(ScheduleType.RunOnce), null, kept);
            TestDomain.Run("Startup");

            // Drops two packages from the domain's Computer Packages.xml and saves it, so the next
            // startup finds them no longer listed.
            Packages list = new Packages(Path.Combine(TestDomain.ShareRoot, TestDomain.DomainFolder, "Computer", "Packages.xml"));
            list.PackageInfos.Remove(first);
            list.PackageInfos.Remove(second);
            list.Save();
            TestDomain.Run("Startup");

            // The removed counts show cleanup ran once for each dropped package but not for kept,
            // which is still listed for OU rnd.
            Assert.Equal(new[] { 0, 1, 1 }, new[] { domain.Ran("kept removed"), domain.Ran("first removed"), domain.Ran("second removed") });
            foreach (Guid dropped in new[] { first, second })
            {
                Assert.False(TestDomain.KeyExists(CacheKey + @"\AppliedHistory\" + dropped));
                Assert.False(File.Exists(TestDomain.CacheFile(dropped)));
            }
        }

        [Fact]
        public void Only_an_instance_started_earlier_makes_a_new_one_wait()
        {
            string name = Process.GetCurrentProcess().ProcessName;
            // A copy of sleep under this test process's own name is a namesake that starts after
            // the test process, which is what IsProcessAlreadyRunning must not count.
            File.Copy("/bin/sleep", name);
            MethodInfo isAlreadyRunning = typeof(Agent).Assembly.GetType("ElreVan.Policy.Client.Program").GetMethod("IsProcessAlreadyRunning");
            using (Process later = Process.Start(Path.GetFullPath(name), "10"))
            {
                // Waits until both namesakes are visible by name, so the check sees the later
                // process.
                while (Process.GetProcessesByName(name).Length < 2)
                    Thread.Sleep(10);
                // IsProcessAlreadyRunning is reached by reflection and, from the test process,
                // must report false.
                Assert.False((bool)isAlreadyRunning.Invoke(null, null));
                later.Kill();
            }
        }

        [Fact]
        public void Without_an_argument_it_logs_and_does_nothing()
        {
            domain.AddPackage(TestDomain.DomainFolder, "domain", TestDomain.NewSchedule(ScheduleType.RunOnce));
            // Started with no argument: no package runs and the cache key is never created.
            TestDomain.Run();
            Assert.Equal(0, domain.Ran("domain"));
            Assert.False(TestDomain.KeyExists(CacheKey));
        }

        [Fact]
        public void With_Debug_set_the_run_is_traced_to_the_temp_folder()
        {
            using (RegistryKey client = Registry.LocalMachine.CreateSubKey(TestDomain.ClientKey))
                client.SetValue("Debug", 1);
            Environment.SetEnvironmentVariable("temp", domain.WorkFolder);

            TestDomain.Run("Startup");

            string log = Path.Combine(domain.WorkFolder, "MassDeployClient.log");
            Assert.Contains("EntryPoint", File.ReadAllText(log));
        }
    }
}

/*
 * These are xUnit tests of the ElreVan.Policy library. They cover running and copying with
 * Command, deploy and cleanup with PackageCore, its scheduling decisions, XML round trips, saving
 * Packages, Target folder names and caching. Each test class instance owns a TestDomain, which
 * creates a fresh working folder and makes it the current directory, so relative paths in the
 * tests resolve there. LoadPackage is the usual way a test gets a PackageCore: it writes a package
 * XML with the given schedule and deploy commands and no cleanup commands, then reads it back
 * through LoadXml.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Xml;
using ElreVan.Policy;
using Xunit;

namespace ElreVan.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test and disposes it afterwards, so no test sees
    /// another's files, environment variables or registry keys.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// Constructing the domain sets the current directory, MASSDEPLOYER_DIRECTORY and
        /// COMPUTERNAME (PC1) before any test body runs.
        /// </summary>
        private readonly TestDomain domain = new TestDomain();

        public void Dispose()
        {
            // Removes the client's registry key and the /evtest.local share, moves the current
            // directory back to the temp folder and deletes the work folder.
            domain.Dispose();
        }

        private PackageCore LoadPackage(Schedule schedule, params Command[] deploy)
        {
            // A fresh GUID name lets one test load several packages without one file overwriting
            // another.
            string path = Path.Combine(domain.WorkFolder, Guid.NewGuid() + ".xml");
            TestDomain.WritePackageFile(path, schedule, deploy, new Command[0]);
            PackageCore package = new PackageCore();
            package.LoadXml(path);
            return package;
        }

        [Fact]
        public void Command_copies_a_file_or_a_folder_and_judges_the_exit_code_by_the_success_codes()
        {
            Directory.CreateDirectory("source/sub");
            File.WriteAllText("source/a.txt", "a");
            File.WriteAllText("source/sub/b.txt", "b");

            // The success codes are a comma list, so "0,3" makes the exit status 3 of this script
            // count as success.
            Command command = TestDomain.Shell("exit 3", "0,3");
            command.FileCopyOption = CopyOption.CopyFile;
            command.FileOrFolderPath = Path.Combine(domain.WorkFolder, "source/a.txt");
            // The trailing slash marks CopyTo as a folder, so the file lands as files/a.txt under
            // the working folder.
            command.CopyTo = Path.Combine(domain.WorkFolder, "files") + "/";
            Assert.True(command.Execute());
            Assert.Equal(3, command.ReturnCode);
            Assert.True(File.Exists("files/a.txt"));

            command.FileCopyOption = CopyOption.CopyFolder;
            command.FileOrFolderPath = Path.Combine(domain.WorkFolder, "source");
            command.CopyTo = Path.Combine(domain.WorkFolder, "tree");
            command.SuccessCode = "0";
            // With success code "0" the exit status 3 now fails, yet the next assert shows the
            // folder was still copied, sub-folders included.
            Assert.False(command.Execute());
            Assert.Equal("b", File.ReadAllText("tree/sub/b.txt"));

            // A rerun copies over what the last run left, and the program's path may name
            // environment variables.
            command.SuccessCode = "";
            // "%EVTEST_BIN%/sh" should expand to /bin/sh, the same shell Shell sets.
            Environment.SetEnvironmentVariable("EVTEST_BIN", "/bin");
            command.Executer = "%EVTEST_BIN%/sh";
            // An empty SuccessCode lets exit status 3 pass, where "0" failed it above.
            Assert.True(command.Execute());
        }

        [Fact]
        public void ExecuteDeploy_stops_after_a_failed_command_only_when_it_quits_on_failure()
        {
            Schedule schedule = new Schedule();
            // The first command fails and has QuitOnFailure set, so the second never logs: the
            // count is 0.
            Assert.False(LoadPackage(schedule, TestDomain.Shell("exit 1", "0", true), TestDomain.Shell("echo after-quit >> ran.log")).ExecuteDeploy());
            Assert.Equal(0, domain.Ran("after-quit"));

            // Without QuitOnFailure the second command still runs once, but the deploy as a whole
            // still reports failure.
            Assert.False(LoadPackage(schedule, TestDomain.Shell("exit 1"), TestDomain.Shell("echo after-failure >> ran.log")).ExecuteDeploy());
            Assert.Equal(1, domain.Ran("after-failure"));

            Assert.True(LoadPackage(schedule, TestDomain.Shell("true"), TestDomain.Shell("true")).ExecuteDeploy());
            Assert.True(LoadPackage(schedule, TestDomain.Shell("true")).ExecuteCleanup());
        }

        [Fact]
        public void Schedule_PackageInfo_and_Command_round_trip_through_their_XML()
        {
            XmlDocument doc = new XmlDocument();
            Schedule schedule = new Schedule();
            schedule.MyScheduleType = ScheduleType.RunOnlyIfNetworkNotReachable;
            schedule.StartupOrLogon = false;
            schedule.IsTimeSelected = true;
            schedule.Time = new DateTime(2026, 3, 4, 5, 6, 7);
            schedule.RunEvenIfNetworkNotReachable = true;
            // Builds the Schedule's element in doc and parses it back, so each assert below checks
            // one property through the XML.
            Schedule loaded = Schedule.LoadXml(schedule.GetXmlElement(doc));
            Assert.Equal(ScheduleType.RunOnlyIfNetworkNotReachable, loaded.MyScheduleType);
            Assert.False(loaded.StartupOrLogon);
            // RefreshCycle is never set on this schedule yet comes back true.
            Assert.True(loaded.RefreshCycle);
            Assert.True(loaded.IsTimeSelected);
            Assert.Equal(schedule.Time, loaded.Time);
            Assert.True(loaded.RunEvenIfNetworkNotReachable);

            Guid guid = Guid.NewGuid();
            PackageInfo info = PackageInfo.LoadXml(new PackageInfo("Editor", guid, 7).GetXmlElement(doc));
            // Packing the values into object arrays lets one Assert.Equal compare name, GUID and
            // version together.
            Assert.Equal(new object[] { "Editor", guid, 7 }, new object[] { info.PackageName, info.PackageGuid, info.PackageVersion });

            Command command = TestDomain.Shell("true", "0,3010", true);
            command.FileCopyOption = CopyOption.CopyFolder;
            command.RunInteractively = true;
            Command copy = Command.LoadXml(command.GetXmlElement(doc));
            // "/bin/sh" is the Executer that TestDomain.Shell gives every command it builds.
            Assert.Equal(new object[] { "/bin/sh", command.Arguments, CopyOption.CopyFolder, true, "0,3010", true },
                new object[] { copy.Executer, copy.Arguments, copy.FileCopyOption, copy.RunInteractively, copy.SuccessCode, copy.QuitOnFailure });
        }

        [Fact]
        public void Packages_save_writes_the_next_version_and_an_empty_list_deletes_the_file()
        {
            string path = Path.Combine(domain.WorkFolder, "Packages.xml");
            Packages packages = new Packages(path);
            Guid guid = Guid.NewGuid();
            packages.PackageInfos.Add(guid, new PackageInfo("Editor", guid, 2));
            packages.Save();

            Packages loaded = new Packages(path);
            // The first Save writes version 1.
            Assert.Equal(1, loaded.Version);
            Assert.Equal(2, loaded.PackageInfos[guid].PackageVersion);
            loaded.Save();
            // Saving the loaded list again raises the version from 1 to 2.
            Assert.Equal(2, new Packages(path).Version);

            loaded.PackageInfos.Clear();
            loaded.Save();
            // Saving an empty list removes Packages.xml instead of writing it.
            Assert.False(File.Exists(path));
        }

        [Theory]
        [InlineData("DC=evtest,DC=local", TargetType.Domain)]
        [InlineData("OU=rnd,DC=evtest,DC=local", TargetType.OU)]
        [InlineData("CN=Developers,OU=rnd,DC=evtest,DC=local", TargetType.Group)]
        [InlineData("CN=PC1,OU=rnd,DC=evtest,DC=local", TargetType.Computer)]
        [InlineData("CN=Alice,OU=rnd,DC=evtest,DC=local", TargetType.User)]
        public void Target_of_a_directory_entry_round_trips_through_its_folder_name(string dn, TargetType type)
        {
            Target target = new Target(new DirectoryEntry("LDAP://" + dn));
            // The folder name is the type and the DN joined by "_", for example
            // "OU_OU=rnd,DC=evtest,DC=local", the same as TestDomain.RndFolder.
            Assert.Equal(type + "_" + dn, target.FolderName);

            // Parsing the folder name with "User" gives back the type and the DN, and sets
            // ConfType to User.
            Target parsed = new Target(target.FolderName, "User");
            Assert.Equal(new object[] { type, dn, ConfigurationType.User }, new object[] { parsed.Type, parsed.DN, parsed.ConfType });
        }

        [Theory]
        // type, startupOrLogon, refreshCycle, minutes to the selected time (0: none), runEvenOffline, mode, reachable, expected
        [InlineData(ScheduleType.RunOnce, true, false, 0, false, PolicyMode.Logon, true, true)]
        [InlineData(ScheduleType.RunOnce, true, false, 0, false, PolicyMode.Refresh, true, false)]
        [InlineData(ScheduleType.RunOnce, false, true, 0, false, PolicyMode.Refresh, true, true)]
        [InlineData(ScheduleType.RunOnce, false, false, 40, false, PolicyMode.Startup, true, true)]
        [InlineData(ScheduleType.RunOnce, false, false, 50, false, PolicyMode.Startup, true, false)]
        [InlineData(ScheduleType.RunRegularly, true, true, 0, false, PolicyMode.Startup, false, false)]
        [InlineData(ScheduleType.RunRegularly, true, true, 0, true, PolicyMode.Startup, false, true)]
        [InlineData(ScheduleType.RunOnlyIfNetworkNotReachable, true, true, 0, false, PolicyMode.Startup, true, false)]
        [InlineData(ScheduleType.RunOnlyIfNetworkNotReachable, true, true, 0, false, PolicyMode.Startup, false, true)]
        public void ShouldRunNow_needs_the_network_condition_and_one_chosen_occasion(ScheduleType type, bool startupOrLogon,
            bool refreshCycle, int minutesToTime, bool runEvenOffline, PolicyMode mode, bool reachable, bool expected)
        {
            Schedule schedule = TestDomain.NewSchedule(type, startupOrLogon, refreshCycle);
            // A value of 0 means no time is selected. Otherwise Time lies that many minutes ahead:
            // 40 minutes runs at Startup, but 50 does not.
            schedule.IsTimeSelected = minutesToTime != 0;
            schedule.Time = DateTime.Now.AddMinutes(minutesToTime);
            schedule.RunEvenIfNetworkNotReachable = runEvenOffline;
            // The rows show that a RunOnce startup/logon package runs at Logon but not at Refresh.
            // A RunRegularly package stays idle offline unless RunEvenIfNetworkNotReachable is
            // set. RunOnlyIfNetworkNotReachable runs only when reachable is false.
            Assert.Equal(expected, LoadPackage(schedule).ShouldRunNow(mode, reachable));
        }

        [Theory]
        // type, ranNow, succeeded, should run again, startupOrLogon, should register when it did not run now
        [InlineData(ScheduleType.RunOnce, true, true, false, true, true)]
        [InlineData(ScheduleType.RunOnce, false, false, true, false, false)]
        [InlineData(ScheduleType.RunUntilSuccess, true, false, true, false, false)]
        [InlineData(ScheduleType.RunUntilSuccess, true, true, false, false, false)]
        [InlineData(ScheduleType.RunRegularly, true, true, true, false, false)]
        [InlineData(ScheduleType.RunOnlyIfNetworkNotReachable, true, true, true, false, true)]
        public void ShouldRunAgain_and_ShouldRegisterForSchedule_follow_the_schedule_type(ScheduleType type, bool ranNow,
            bool succeeded, bool runAgain, bool startupOrLogon, bool register)
        {
            PackageCore package = LoadPackage(TestDomain.NewSchedule(type, startupOrLogon, false));
            // Only a RunOnce that did run and a RunUntilSuccess that succeeded stop. RunRegularly
            // and RunOnlyIfNetworkNotReachable always go again here.
            Assert.Equal(runAgain, package.ShouldRunAgain(ranNow, succeeded));
            // With argument false, RunOnce registers only when startupOrLogon is set, while
            // RunOnlyIfNetworkNotReachable registers even without it.
            Assert.Equal(register, package.ShouldRegisterForSchedule(false));
            // With argument true every row registers.
            Assert.True(package.ShouldRegisterForSchedule(true));
        }

        [Fact]
        public void Cache_copies_the_package_file_into_the_cache_folder_of_the_computer_or_user()
        {
            string path = Path.Combine(domain.WorkFolder, Guid.NewGuid() + ".xml");
            TestDomain.WritePackageFile(path, new Schedule(), new Command[0], new Command[0]);
            PackageCore package = new PackageCore();
            package.Cache(string.Empty, path);
            package.Cache("S-1-5-21-1", path);
            package.Cache("S-1-5-21-1", path);
            // An empty SID selects the computer's cache folder and a SID selects that user's
            // folder; caching the same file a second time must not throw.
            Assert.True(File.Exists(Path.Combine(Packages.GetCachePath(string.Empty), Path.GetFileName(path))));
            Assert.True(File.Exists(Path.Combine(Packages.GetCachePath("S-1-5-21-1"), Path.GetFileName(path))));
        }
    }
}

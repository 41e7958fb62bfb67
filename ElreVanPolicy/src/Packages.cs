/*
 * Loads a packages XML file into PackageInfo entries keyed by package GUID, saves it back with a
 * raised version, and runs the packages for the computer or for one user. Registry keys under HKLM
 * record which versions were applied. The packages file's own version sits under a root built from
 * the sid and the file's folder names, and each package's version sits in a subkey named by its
 * GUID. Execute compares those values, runs the packages that differ, then writes versions,
 * applied-history keys and schedule marker keys. Throughout, an empty sid stands for the computer
 * and a non-empty one for that user.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32;
using System.Xml;
using ElreVan.Policy.Utilities;

namespace ElreVan.Policy
{
	public class Packages
	{
        private string filePath;
        private int version;
        private Dictionary<Guid,PackageInfo> packageInfos=new Dictionary<Guid,PackageInfo>();
        private Target packagesTarget;

        #region Properties
        public string FilePath
        {
            get
            {
                return filePath;
            }
        }

        public int Version
        {
            get
            {
                return version;
            }
        }

        public Target PackagesTarget
        {
            get
            {
                if (null == packagesTarget)
                {
                    // Built once, on first access, from the names of the folder that holds the
                    // file and of that folder's parent; e.g. for A\B\file.xml the two names passed
                    // are A and B.
                    packagesTarget = new Target(Directory.GetParent(this.FilePath).Parent.Name,
                        Directory.GetParent(this.FilePath).Name);
                }
                return packagesTarget;
            }
        }

        public Dictionary<Guid,PackageInfo> PackageInfos
        {
            get
            {
                return packageInfos;
            }
            set
            {
                packageInfos = value;
            }
        }
        #endregion

        #region functions
        private Packages()
        {
        }

        /// <summary>
        /// When the file is absent, version stays 0 and the dictionary stays empty.
        /// </summary>
        public Packages(string filePath)
        {
            Tracer.LogEntrace(filePath);
            this.filePath = filePath;

            if (File.Exists(filePath))
            {
                LoadXml(filePath);
            }
            Tracer.LogExit();
        }

        public void LoadXml(string filePath)
        {
            Tracer.LogEntrace(filePath);
            XmlDocument doc = XmlWrapper.Load(filePath);

            XmlElement packagesNode = doc.DocumentElement;
            // The root element must carry a numeric Version attribute: a missing attribute throws
            // NullReferenceException and a non-numeric one throws FormatException.
            this.version = int.Parse(packagesNode.Attributes["Version"].Value);

            Dictionary<Guid,PackageInfo> tmpPackageInfos = new Dictionary<Guid,PackageInfo>();

            // The foreach casts every child node to XmlElement, so a comment or whitespace node
            // among the children throws InvalidCastException; a GUID that appears twice makes
            // Dictionary.Add throw.
            foreach(XmlElement childNode in packagesNode.ChildNodes)
            {
                PackageInfo packageInfo = PackageInfo.LoadXml(childNode);
                tmpPackageInfos.Add(packageInfo.PackageGuid,packageInfo);
            }
            
            // The dictionary is replaced only after every child has parsed, so a failure partway
            // through keeps the previous entries, although version has already been updated by
            // then.
            this.PackageInfos = tmpPackageInfos;
            Tracer.LogExit();
        }

        public void Save()
        {
            Tracer.LogEntrace();

            // With no packages, the file is removed instead of being written empty.
            if (this.PackageInfos.Count > 0)
            {
                XmlDocument doc = new XmlDocument();

                XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                doc.InsertBefore(xmldecl, doc.DocumentElement);

                XmlElement packagesNode = doc.CreateElement("Packages");
                // The written version is one above the loaded one, e.g. 4 becomes 5, so isModified
                // on a machine that recorded 4 reports a change; this object's own version field
                // is not updated.
                packagesNode.SetAttribute("Version", (this.Version + 1).ToString());

                foreach (KeyValuePair<Guid, PackageInfo> pair in PackageInfos)
                {
                    packagesNode.AppendChild(pair.Value.GetXmlElement(doc));
                }
                doc.AppendChild(packagesNode);

                doc.Save(this.FilePath);
            }
            else
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }

            Tracer.LogExit();
        }

        public bool isModified(string userSid)
        {
            Tracer.LogEntrace(userSid);
            bool result = false;

            // True when the registry key or its Version value is missing, or when the value holds
            // a different number.
            if (!IsVersionEqual(this.Version, GetTargetRegistrySubKeyRoot(userSid, this.FilePath)))
                result = true;

            Tracer.LogExit();
            return result;
        }

        public Dictionary<Guid, int> Execute(string userSid, PolicyMode policyMode)
        {
            Tracer.LogEntrace(userSid, policyMode);

            // Holds one entry per package taken up in this run, each set to 0 here.
            Dictionary<Guid, int> exitCodeInfo = new Dictionary<Guid, int>();
            // Becomes false if any package finishes without its version written. The overall
            // version then stays unwritten, so isModified keeps reporting a change.
            bool writeVersion = true;
            string targetRegistrySubKeyRoot = GetTargetRegistrySubKeyRoot(userSid, this.FilePath);

            // execute packages one by one
            foreach (KeyValuePair<Guid, PackageInfo> pair in PackageInfos)
            {
                // A package whose version recorded under root\<GUID> already matches is skipped
                // entirely: it is not run, logged or cached.
                if (!IsVersionEqual(pair.Value.PackageVersion, Path.Combine(targetRegistrySubKeyRoot, pair.Value.PackageGuid.ToString())))
                {
                    // add a item to exitCodeInfo
                    exitCodeInfo.Add(pair.Key, 0);

                    bool writeSubKeyVersion = false;  // Mark whether to write package version.

                    // package xml path
                    string packageFilePath = Path.Combine(Directory.GetParent(this.FilePath).FullName, pair.Value.PackageGuid.ToString() + ".xml");

                    // create package
                    PackageCore package = new PackageCore();

                    // The package file is read while impersonating the logged-on user, so it is
                    // read with that user's rights; the revert below always follows.
                    if (!string.IsNullOrEmpty(userSid))
                        AdvApi32.ImpersonateUser(WTSWrapper.GetUserToken());

                    try
                    {
                        package.LoadXml(packageFilePath);
                    }
                    finally
                    {
                        if (!string.IsNullOrEmpty(userSid))
                            AdvApi32.RevertImpersonation();
                    }

                    bool executeDeployResult = false;

                    // Check package should run now? Startup/Logon/Refresh
                    // Check the package should run later? Or is it completed?
                    bool runNow = package.ShouldRunNow(policyMode,true);
                    // ExecuteDeploy is called only when ShouldRunNow allows it; otherwise
                    // executeDeployResult reaches ShouldRunAgain as false.
                    if (runNow)
                    {
                        executeDeployResult = package.ExecuteDeploy();
                    } 
                    bool shouldRunAgain = package.ShouldRunAgain(runNow, executeDeployResult);
                    if (shouldRunAgain)
                    {
                        // run it later
                        if (package.ShouldRegisterForSchedule(runNow))
                        {
                            // A package that must run again still gets its version written once it
                            // is registered for schedule, so later Execute calls skip it. Only a
                            // package that needs another run but is not registered leaves
                            // writeSubKeyVersion false.
                            writeSubKeyVersion = true;
                            WriteRegistryForSchedule(userSid, pair.Value.PackageGuid.ToString());
                        }
                    }
                    else  // No need to run it later. the package is completed.
                    {
                        writeSubKeyVersion = true;
                    }
                    // write package version
                    if (writeSubKeyVersion)
                    {
                        // E.g. with root R and package GUID G at version 3, the value Version=3 is
                        // written to HKLM\R\G.
                        WriteVersion(pair.Value.PackageVersion, Path.Combine(targetRegistrySubKeyRoot, pair.Value.PackageGuid.ToString()));
                    }
                    else
                        writeVersion = false;

                    // write history
                    WriteAppliedHistory(userSid, pair.Key.ToString());

                    package.Cache(userSid, packageFilePath);
                }
            }

            // Written last, and only if every package processed here recorded its own version.
            // When no package needed processing, it is written straight away.
            if (writeVersion)
                WriteVersion(this.Version, targetRegistrySubKeyRoot);

            Tracer.LogExit(exitCodeInfo);
            return exitCodeInfo;
        }
        #endregion

        #region Static functions
        /// <summary>
        /// Relative HKLM path under which all version, history and schedule keys are built. Because
        /// it is a public static field, changing it moves every key derived from it.
        /// </summary>
        public static string registryRoot = @"Software\ElreVanTechnologies\MassDeployer\Client\Cache";

        public static string GetCachePath(string userSid)
        {
            Tracer.LogEntrace(userSid);

		    // Made full, as Mono's system folder is empty and its file checks miss relative paths.
		    string result = Path.GetFullPath(Path.Combine( Environment.SystemDirectory, @"MassDeployer\Client\Cache"));
		    // Equals on a null sid throws NullReferenceException, so the computer must be given as
		    // an empty string, which maps to the Computer subfolder.
		    if(userSid.Equals(string.Empty))
		        result=Path.Combine(result, "Computer");
		    else
		        result=Path.Combine(result, userSid);

            Tracer.LogExit(result);
            return result;
        }


        public static void WriteAppliedHistory(string userSid, string packageGuid)
        {
            Tracer.LogEntrace(userSid, packageGuid);

            // Creates an empty key named by the package GUID. CreateSubKey opens the key if it
            // already exists, so repeated runs still leave a single key.
            string appliedHistory = Path.Combine(GetAppliedHistoryPath(userSid), packageGuid);
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey(appliedHistory);
            regKey.Close();

            Tracer.LogExit();
        }

        // to calculate schedule, Global schedule+computer/user schedule
        public static void WriteRegistryForSchedule(string userSid, string packageGuid)
        {
            Tracer.LogEntrace(userSid, packageGuid);

            // Only the key's presence is recorded, with no values, e.g. at
            // registryRoot\<sid>\Schedule\<GUID> for a user.
            string schedule = System.IO.Path.Combine(GetSchedulePath(userSid), packageGuid);
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey(schedule);
            regKey.Close();

            Tracer.LogExit();
        }

        public static string GetAppliedHistoryPath(string userSid)
        {
            Tracer.LogEntrace(userSid);

            string result = System.IO.Path.Combine(registryRoot, userSid);
            // An empty sid drops the sid level, giving registryRoot\AppliedHistory for the
            // computer and registryRoot\<sid>\AppliedHistory for a user.
            if ( 0 == userSid.CompareTo(string.Empty))
            {
                result = registryRoot;
            }
            result = System.IO.Path.Combine(result, "AppliedHistory");

            Tracer.LogExit(result);
            return result;
        }

        public static string GetSchedulePath(string userSid)
        {
            Tracer.LogEntrace(userSid);

            string result = System.IO.Path.Combine(registryRoot, userSid);
            if (0 == userSid.CompareTo(string.Empty))
            {
                result = registryRoot;
            }
            result = System.IO.Path.Combine(result, "Schedule");

            Tracer.LogExit(result);
            return result;
        }

        public static void WriteVersion(int version, string subKeyPath)
        {
            Tracer.LogEntrace(version, subKeyPath);

            // CreateSubKey creates any missing keys along the path, so a first write needs no
            // earlier setup; the int is stored as a DWORD value.
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey(subKeyPath);
            regKey.SetValue("Version", version);
            regKey.Close();

            Tracer.LogExit();
        }

        public static bool IsVersionEqual(int version, string subKeyPath)
        {
            Tracer.LogEntrace(version, subKeyPath);           
            bool result = false;
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subKeyPath);

            if (regKey != null)
            {
                object versionObject = regKey.GetValue("Version");
                // The stored value is compared through ToString and int.Parse, so a string of
                // digits also matches; a non-numeric value throws FormatException.
                if (versionObject != null && version == int.Parse(versionObject.ToString()))
                    result = true;
                regKey.Close();
            }
            Tracer.LogExit(result);

            return result;
        }

        public static string GetTargetRegistrySubKeyRoot(string userSid, string packagesFilePath)
        {
            Tracer.LogEntrace(userSid, packagesFilePath);
            
            string retStr;
            // E.g. with target key K, the root is registryRoot\K for the computer and
            // registryRoot\<sid>\K for a user.
            if (userSid.Equals(string.Empty))
            {
                retStr = System.IO.Path.Combine(registryRoot, GetTargetKey(packagesFilePath));
            }
            else
            {
                retStr = System.IO.Path.Combine(Path.Combine(registryRoot, userSid), GetTargetKey(packagesFilePath));
            }

            Tracer.LogExit();
            return retStr;
        }

        private static string GetTargetKey(string packagesFilePath)
        {
            Tracer.LogEntrace(packagesFilePath);

            // Reads the same two folder names that PackagesTarget uses, working from the given
            // path because this method is static.
            Target target = new Target(Directory.GetParent(packagesFilePath).Parent.Name,
                    Directory.GetParent(packagesFilePath).Name);

            string result = target.FolderName;
            // For Group, User and Computer targets, the name of the folder one level higher is
            // appended, e.g. X\A\B\file.xml gives FolderName\X; any other target type gives just
            // FolderName.
            if (target.Type.Equals(TargetType.Group) || target.Type.Equals(TargetType.User)
                || target.Type.Equals(TargetType.Computer))
            {
                result = System.IO.Path.Combine(result, Directory.GetParent(packagesFilePath).Parent.Parent.Name);
            }

            Tracer.LogExit(result);
            return result;
        }
        #endregion
    }
}

/*
 * Deploys packages by policy, for the machine and for the logged-on user. EntryPoint uses the mode
 * to choose computer policy, user policy or both. Each is applied only when the domain is
 * reachable and the root path exists. Applying builds Packages files from folders derived from the
 * account's distinguished name, runs those that changed, and cleans up packages that are no longer
 * listed. EntryPoint then runs packages scheduled in the registry, skipping any GUID the applying
 * step just executed, so the applying methods hand their executed GUID sets back to EntryPoint.
 * Computer work uses an empty SID, and user work uses the user's SID, to select the registry and
 * cache paths.
 */
using System;
using System.Net.NetworkInformation;
using System.DirectoryServices;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using ElreVan.Policy.Utilities;
namespace ElreVan.Policy.Client
{
    /// <summary>
    /// Every method is static. Between calls the methods share nothing in memory, only the registry
    /// keys, the cache files and the root share.
    /// </summary>
    public class Agent
    {
        #region public properties and functions
        static public string EventLogApplicatoinName = "MassDeployer Client";

        /// <summary>
        /// Startup applies only computer policy. Logon applies user policy and then computer
        /// policy. Any other mode, such as Refresh from Program, applies computer policy and then
        /// user policy. Scheduled packages are considered even when the domain is unreachable or
        /// the root path is missing, because ShouldRunNow receives isDomainReachable and decides on
        /// its own.
        /// </summary>
        static public void EntryPoint(PolicyMode policyMode)
        {
            Tracer.LogEntrace(policyMode);
            // These stay empty whenever policy is skipped. In that case every scheduled package
            // becomes a candidate in ApplyScheduledPackages.
            Dictionary<Guid, int> processedUserGuidList = new Dictionary<Guid, int>();
            Dictionary<Guid, int> processedComputerGuidList = new Dictionary<Guid, int>();
            bool isDomainReachable = DomainUtility.IsDomainReachable();
            bool isRootPathExist = AppUtil.CheckRootPathExist();
           



            if (policyMode.Equals(PolicyMode.Startup))
            {
                if (isDomainReachable)
                {
                    if (isRootPathExist)
                    {
                        processedComputerGuidList = ApplyComputerPolicy(policyMode);
                    }
                }
                // An empty SID selects the computer's schedule. GUIDs that ApplyComputerPolicy
                // just executed are skipped, so a package does not run twice in one pass.
                ApplyScheduledPackages(policyMode, string.Empty, isDomainReachable, processedComputerGuidList);
            }
            else if (policyMode.Equals(PolicyMode.Logon))//do user then computer policy.
            {
                // With no Explorer session, the whole user part is skipped, but the computer part
                // below still runs.
                if (isAnyUserLoggedOn())
                {
                    if (isDomainReachable)
                    {
                        if (isRootPathExist)
                        {
                            processedUserGuidList = ApplyUserPoicy(policyMode);
                        }
                    }
                    ApplyScheduledPackages(policyMode, GetLoggedOnUserSid(), isDomainReachable, processedUserGuidList);
                }

                if (isDomainReachable)
                {
                    if (isRootPathExist)
                    {
                        processedComputerGuidList = ApplyComputerPolicy(policyMode);
                    }
                }
                ApplyScheduledPackages(policyMode, string.Empty, isDomainReachable, processedComputerGuidList);
            }
            else//both
            {
                if (isDomainReachable)
                {
                    if (isRootPathExist)
                    {
                        processedComputerGuidList = ApplyComputerPolicy(policyMode);
                        // User policy comes after computer policy and only inside the domain and
                        // root checks. isAnyUserLoggedOn is asked again before the user schedule,
                        // so the two answers can differ if a session starts or ends in between.
                        if (isAnyUserLoggedOn())
                        {
                            processedUserGuidList = ApplyUserPoicy(policyMode);
                        }
                    }
                }
                ApplyScheduledPackages(policyMode, string.Empty, isDomainReachable, processedComputerGuidList);
                
                if (isAnyUserLoggedOn())
                {
                    ApplyScheduledPackages(policyMode, GetLoggedOnUserSid(), isDomainReachable, processedUserGuidList);
                }
                
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Any exception from GetExplorerSessionId counts as nobody logged on. The session id it
        /// returns is not used.
        /// </summary>
        static public bool isAnyUserLoggedOn()
        {
            Tracer.LogEntrace();
            bool isLoggedOn = true;
            try
            {
                WTSWrapper.GetExplorerSessionId();
            }
            catch (Exception e)
            {
                Tracer.LogException(e);
                isLoggedOn = false;
            }
            Tracer.LogExit(isLoggedOn);
            return isLoggedOn;
        }

        /// <summary>
        /// Resolves the SID from the user and domain name of the Explorer session. When there is no
        /// session, GetExplorerSessionId throws out of here, so callers check isAnyUserLoggedOn
        /// first.
        /// </summary>
        static public string GetLoggedOnUserSid()
        {
            Tracer.LogEntrace();

            string sid;
            int sessionId = WTSWrapper.GetExplorerSessionId();
            DomainUtility.getUserSid(WTSWrapper.GetSessionUserName(sessionId), WTSWrapper.GetSessionDomainName(sessionId), out sid);

            Tracer.LogExit(sid);
            return sid;
        }
        #endregion

        #region private properties and functions

        /// <summary>
        /// On a domain controller, searchForGroups is false. GetComputerPackages then also searches
        /// the computer's own folder under each scope and does not recurse. Elsewhere only the
        /// scope folders are searched, recursively.
        /// </summary>
        static public Dictionary<Guid, int> ApplyComputerPolicy(PolicyMode policyMode)
        {
            Tracer.LogEntrace(policyMode);
            Logger.Log("Computer Policy processing starts", EventLogEntryType.Information);
            Dictionary<Guid, int> processedGuidList = new Dictionary<Guid, int>();
            
            List<Packages> packagesList;
            if(DomainUtility.IsThisDomainController())
                    packagesList = GetComputerPackages(false);
            else
                packagesList = GetComputerPackages(true);

            foreach(Packages pgs in packagesList)
            {
                // Only Packages that report a change for the empty computer SID are executed.
                // Unchanged ones still count as in scope, because ProcessOutOfScope receives the
                // whole list.
                if (pgs.isModified(string.Empty))
                {
                    Dictionary<Guid, int> executedguids = pgs.Execute(string.Empty, policyMode);
                    // The int values from Execute are dropped. The dictionary serves as a set, and
                    // each GUID is added once.
                    foreach (KeyValuePair<Guid, int> kp in executedguids)
                    {
                        if (!processedGuidList.ContainsKey(kp.Key))
                        {
                            processedGuidList.Add(kp.Key, 0);
                        }
                    }
                }
            }
           
            // Runs after execution and compares every package listed now with the applied-history
            // keys of the computer.
            ProcessOutOfScope(packagesList,string.Empty);
            Tracer.LogExit(processedGuidList);
            Logger.Log("Computer Policy processing ends", EventLogEntryType.Information);
            return processedGuidList;
        }

        /// <summary>
        /// Impersonates the session user only for the directory lookup, so that
        /// Environment.UserName and UserDomainName name that user. Domain admins also get their own
        /// folder under each scope without recursion. Other users get the scope folders searched
        /// recursively.
        /// </summary>
        static public Dictionary<Guid, int> ApplyUserPoicy(PolicyMode policyMode)
        {
            Tracer.LogEntrace(policyMode);
            Dictionary<Guid, int> processedGuidList = new Dictionary<Guid, int>();

            IntPtr userTokenHandle = new IntPtr();
            List<Packages> packagesList = new List<Packages>();
            userTokenHandle = WTSWrapper.GetUserToken();

            AdvApi32.ImpersonateUser(userTokenHandle);

           
                string loggedOnMemberDN;
                string memberSid;
                try
                {
                // If this throws, the exception leaves the method after the finally block, so no
                // user package runs and no cleanup happens.
                DomainUtility.getUserDNAndSid(Environment.UserName, Environment.UserDomainName, out loggedOnMemberDN, out memberSid);
                Logger.Log(string.Format("User Policy processing starts for {0}", memberSid), EventLogEntryType.Information);



                if (DomainUtility.IsMemberOfDomainAdmin(loggedOnMemberDN))
                    packagesList = GetUserPackages(false, loggedOnMemberDN);
                else
                    packagesList = GetUserPackages(true, loggedOnMemberDN);

                }
                finally
                {
                // Reverted before executing packages, also when the lookup throws, so package
                // execution and cleanup run under the agent's own account.
                AdvApi32.RevertImpersonation();
                }
                foreach (Packages pgs in packagesList)
                {
                    // The member SID selects per-user change tracking and cache. It is the same
                    // SID that ProcessOutOfScope uses below.
                    if (pgs.isModified(memberSid))
                    {
                        Dictionary<Guid, int> executedguids = pgs.Execute(memberSid, policyMode);
                        foreach (KeyValuePair<Guid, int> kp in executedguids)
                        {
                            if (!processedGuidList.ContainsKey(kp.Key))
                            {
                                processedGuidList.Add(kp.Key, 0);
                            }
                        }
                    }
                }

                ProcessOutOfScope(packagesList, memberSid);
                Tracer.LogExit(processedGuidList);
                Logger.Log(string.Format("User Policy processing ends for {0}", memberSid), EventLogEntryType.Information);
           
            return processedGuidList;
        }

        /// <summary>
        /// Each subkey of the schedule path is named by a package GUID. A subkey is skipped if its
        /// GUID is in processedGuidList. Otherwise ShouldRunNow decides whether it runs,
        /// ExecuteDeploy runs it, and ShouldRunAgain, given both results, decides whether the
        /// schedule key stays.
        /// </summary>
        static public void ApplyScheduledPackages(PolicyMode policyMode, string userSid, bool isDomainReachable, Dictionary<Guid, int> processedGuidList)
        {
            Tracer.LogEntrace(policyMode, userSid, isDomainReachable);
            if(string.IsNullOrEmpty(userSid))
                Logger.Log("Computer Policy processing starts",EventLogEntryType.Information);
            else
                Logger.Log(string.Format("User Policy processing starts for {0}", userSid), EventLogEntryType.Information);


                // scheduled packages
                Dictionary<String, PackageCore> scheduledGuidList = getScheduledPackages(userSid);
                
                foreach (KeyValuePair<string, PackageCore> kp in scheduledGuidList)
                {
                    // Keys are strings but the processed set holds Guids, so each name is parsed.
                    // A subkey name that is not a GUID makes new Guid throw a FormatException,
                    // which ends the loop.
                    if (!processedGuidList.ContainsKey(new Guid(kp.Key)))
                    {
                        bool isExecuted = false;
                        bool shouldExecute = kp.Value.ShouldRunNow(policyMode, isDomainReachable);

                        if (shouldExecute)
                        {
                            isExecuted = kp.Value.ExecuteDeploy();
                        }

                        bool shouldRunAgain = kp.Value.ShouldRunAgain(shouldExecute, isExecuted);

                        // Deleting the key drops the package from later passes. The cached XML
                        // file is left where it is.
                        if (!shouldRunAgain)
                            RemoveScheduleRegistry(userSid, kp.Key);


                    }
                }
                if (string.IsNullOrEmpty(userSid))
                    Logger.Log("Computer Policy processing ends", EventLogEntryType.Information);
                else
                    Logger.Log(string.Format("User Policy processing ends for {0}", userSid), EventLogEntryType.Information);
           
           Tracer.LogExit();

        }

        /// <summary>
        /// A package is out of scope when it has an applied-history key but no current Packages
        /// file lists it. Only such GUIDs with an existing cached XML are cleaned up. A GUID
        /// without a cache file keeps its history key and comes up again on every pass.
        /// </summary>
        static public void ProcessOutOfScope(List<Packages> packagesList, string userSid)
        {
            Tracer.LogEntrace(userSid);
            Dictionary<string, int> outOfScopeGuidList = getOutOfScopePackageList(getCurrentPackageList(packagesList), getAppliedPackageList(userSid));
            string cachePath = Packages.GetCachePath(userSid);

            foreach (KeyValuePair<string, int> kp in outOfScopeGuidList)
            {
                string filePath = Path.Combine(cachePath, (kp.Key + ".xml"));
                if (File.Exists(filePath))
                {
                    PackageCore pkg = new PackageCore();
                    pkg.LoadXml(filePath);
                    pkg.ExecuteCleanup();
                    // The records are removed only after ExecuteCleanup returns. If cleanup
                    // throws, the history key and the file remain, and the next pass tries again.
                    RemoveAppliedHistoryRegistry(userSid, kp.Key);
                    RemoveScheduleRegistry(userSid, kp.Key);
                    File.Delete(filePath);
                }
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Called only for GUIDs that getAppliedPackageList read from this same path, so the key
        /// exists. Passing false makes an already missing subkey no error.
        /// </summary>
        static public void RemoveAppliedHistoryRegistry(string userSid, string outOfScopeGuid)
        {
            Tracer.LogEntrace(userSid, outOfScopeGuid);
            RegistryKey root = Registry.LocalMachine.OpenSubKey(Packages.GetAppliedHistoryPath(userSid), true);
            root.DeleteSubKey(outOfScopeGuid, false);
            root.Close();
            Tracer.LogExit();
        }

        /// <summary>
        /// CreateSubKey opens the schedule key, or creates it when missing. ProcessOutOfScope
        /// relies on this, since it also calls here for GUIDs that were never scheduled.
        /// </summary>
        static public void RemoveScheduleRegistry(string userSid, string outOfScopeGuid)
        {
            Tracer.LogEntrace(userSid, outOfScopeGuid);
            RegistryKey root = Registry.LocalMachine.CreateSubKey(Packages.GetSchedulePath(userSid));
            root.DeleteSubKey(outOfScopeGuid, false);
            root.Close();
            Tracer.LogExit();
        }

        /// <summary>
        /// Each subkey name is a GUID whose definition is loaded from &lt;GUID&gt;.xml in the
        /// per-SID cache folder. A missing schedule key gives an empty dictionary.
        /// </summary>
        static public Dictionary<string, PackageCore> getScheduledPackages(string userSid)
        {
            Tracer.LogEntrace(userSid);
            Dictionary<string, PackageCore> scheduledPkgs = new Dictionary<string, PackageCore>();
            string schedulePath = Packages.GetSchedulePath(userSid);
            string cachePath = Packages.GetCachePath(userSid);

            RegistryKey root = Registry.LocalMachine.OpenSubKey(schedulePath, true);

            if (root != null)
            {
                foreach (string keyName in root.GetSubKeyNames())
                {
                    PackageCore pkg = new PackageCore();
                    pkg.LoadXml(Path.Combine(cachePath, (keyName + ".xml")));
                    scheduledPkgs.Add(keyName, pkg);
                }
                root.Close();

            }
            Tracer.LogExit();
            return scheduledPkgs;
        }

        /// <summary>
        /// Computes the set previous minus current, and the int values carry no meaning. For
        /// example, previous {A,B,C} and current {B,D} give {A,C}. Working on a copy leaves
        /// previousPackageList unchanged.
        /// </summary>
        static public Dictionary<string, int> getOutOfScopePackageList(Dictionary<string, int> currentPackageList, Dictionary<string, int> previousPackageList)
        {
            Tracer.LogEntrace();
            Dictionary<string, int> outOfScopePackageList = new Dictionary<string, int>(previousPackageList);
            foreach (KeyValuePair<string, int> kp in currentPackageList)
            {
                outOfScopePackageList.Remove(kp.Key);
            }
            Tracer.LogExit();
            return outOfScopePackageList;
        }

        /// <summary>
        /// Keys come from Guid.ToString(), which is lowercase and hyphenated. They must match the
        /// way applied-history subkeys are named, because the string dictionaries compare
        /// case-sensitively.
        /// </summary>
        static public Dictionary<string, int> getCurrentPackageList(List<Packages> packagesList)
        {
            Tracer.LogEntrace();
            Dictionary<string, int> currentPackageList = new Dictionary<string, int>();

            foreach (Packages pgs in packagesList)
            {
                foreach (KeyValuePair<Guid, PackageInfo> pkgInfo in pgs.PackageInfos)
                {
                    // Two Packages files may list the same package GUID; it counts once.
                    currentPackageList[pkgInfo.Key.ToString()] = 0;
                }
            }
            Tracer.LogExit();
            return currentPackageList;
        }

        /// <summary>
        /// Returns the subkey names under the per-SID applied-history path as a set. A missing path
        /// gives an empty set, so then nothing is out of scope.
        /// </summary>
        static public Dictionary<string, int> getAppliedPackageList(string userSid)
        {
            Tracer.LogEntrace(userSid);
            Dictionary<string, int> appliedPackageList = new Dictionary<string, int>();
            string appliedPath = Packages.GetAppliedHistoryPath(userSid);
            RegistryKey root = Registry.LocalMachine.OpenSubKey(appliedPath);

            if (root != null)
            {
                foreach (string keyName in root.GetSubKeyNames())
                {
                    appliedPackageList.Add(keyName, 0);
                }
                root.Close();

            }
            Tracer.LogExit();
            return appliedPackageList;
        }

        // this function returns dn starting from domain and then OU's in reverse order. eg. DC=domainName:DC=company:OU=rndOU:OU=indiaOU
        static public List<string> getDomainAndOUFromDN(string distinguishedName)
        {
            Tracer.LogEntrace(distinguishedName);

            // For CN=pc1,OU=rnd,OU=india,DC=corp,DC=com the list is DC=corp,DC=com, then
            // OU=rnd,OU=india,DC=corp,DC=com, then OU=india,DC=corp,DC=com. That is the domain
            // first, then each OU suffix from the innermost outward.
            List<string> dnList = new List<string>();
            // The DC= search ignores case. A DN with no DC= part makes IndexOf return -1, and
            // Substring then throws ArgumentOutOfRangeException.
            dnList.Add(distinguishedName.Substring(distinguishedName.IndexOf("DC=", StringComparison.InvariantCultureIgnoreCase)));
            int start = 0, end;
            // The OU= search is case-sensitive. Setting start to end + 1 moves past the current
            // match, so each OU= is found exactly once.
            end = distinguishedName.IndexOf("OU=", start);
            while (end != -1)
            {
                dnList.Add(distinguishedName.Substring(end));
                start = end + 1;
                end = distinguishedName.IndexOf("OU=", start);
            }
            Tracer.LogExit();
            return dnList;
        }

        /// <summary>
        /// Passing true as isUser keeps only folders ending in User. searchForGroups also turns
        /// recursion on, so the non-admin path searches deeper folders, while the admin path adds
        /// the user's own folder and stays at one level.
        /// </summary>
        static public List<Packages> GetUserPackages(bool searchForGroups, string userDN)
        {
            Tracer.LogEntrace(searchForGroups, userDN);
            List<string> scopeList;
            if(searchForGroups)
                scopeList = GetScopeFolderNameList(getDomainAndOUFromDN(userDN), string.Empty);
            else
                scopeList = GetScopeFolderNameList(getDomainAndOUFromDN(userDN), userDN);
            
            List<Packages> packagesList = new List<Packages>();
            foreach (string folderName in scopeList)
            {

                List<string> packageFilesList = GetPackageFilesList(folderName, true, searchForGroups);
                foreach (string packageFile in packageFilesList)
                {
                    packagesList.Add(new Packages(packageFile));
                }
            }
            Tracer.LogExit();
            return packagesList;
        }

        /// <summary>
        /// Maps each scope DN to its Target folder name. When sourceDN is given, it also adds that
        /// object's folder nested under each scope folder. For example, scope folders D and R with
        /// source folder S give D, D\S, R, R\S.
        /// </summary>
        static public List<string> GetScopeFolderNameList(List<string> scopeDNList, string sourceDN)
        {
            Tracer.LogEntrace();
            List<string> folderNameList = new List<string>();
            string sourceFolderName = "";
            if (!string.IsNullOrEmpty(sourceDN))
                sourceFolderName = new Target(new DirectoryEntry(ActiveDirectoryUtility.GetLDAPPathFromDN(sourceDN))).FolderName;
            foreach (string scopeDN in scopeDNList)
            {
                Target searchTarget = new Target(new DirectoryEntry(ActiveDirectoryUtility.GetLDAPPathFromDN(scopeDN)));
                folderNameList.Add(searchTarget.FolderName);
                if (!string.IsNullOrEmpty(sourceDN))
                    folderNameList.Add(Path.Combine(searchTarget.FolderName, sourceFolderName));
            }
            
            
            Tracer.LogExit();
            return folderNameList;
        }

        /// <summary>
        /// Folder names are relative to AppUtil.GetRootPath(). A missing folder gives an empty list
        /// and a trace line, not an exception.
        /// </summary>
        static public List<string> GetPackageFilesList(string folderName, bool isUser, bool isRecursive)
        {
            Tracer.LogEntrace(folderName, isUser, isRecursive);
            List<string> xmlFilesList = new List<string>();
            string folderPath = Path.Combine(AppUtil.GetRootPath(), folderName);
            if (Directory.Exists(folderPath))
            {
                
                foreach (string file in GetFiles(folderPath, isUser, isRecursive))
                {
                    xmlFilesList.Add(file);
                }
            }
            else
            {
             
                Tracer.Log("{0} doesnot exist or domain not reachable",folderPath);
            }
            Tracer.LogExit();
            return xmlFilesList;
        }

        /// <summary>
        /// Directories whose path ends in User or Computer, in any case, are leaves. Only their
        /// Packages.xml is taken, chosen by isUser, and they are never descended into. Other
        /// directories are searched only when isRecursive is set. The Packages.xml directly in
        /// folderPath is never read.
        /// </summary>
        static public List<string> GetFiles(string folderPath, bool isUser, bool isRecursive)
        {
            Tracer.LogEntrace(folderPath, isUser, isRecursive);

            List<string> xmlFilesList = new List<string>();
            foreach (string dir in Directory.GetDirectories(folderPath))
            {
                if (dir.EndsWith("User", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (isUser && File.Exists(Path.Combine(dir, "Packages.xml")))
                    {
                        xmlFilesList.Add(Path.Combine(dir, "Packages.xml"));
                    }
                }
                else if (dir.EndsWith("Computer", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!isUser && File.Exists(Path.Combine(dir, "Packages.xml")))
                    {
                        xmlFilesList.Add(Path.Combine(dir, "Packages.xml"));
                    }
                }
                else if (isRecursive)
                {
                    // Passes true, so every nested level keeps recursing whatever the caller
                    // asked.
                    xmlFilesList.AddRange(GetFiles(dir, isUser, true));
                    
                }
            }
            Tracer.LogExit();
            return xmlFilesList;
        }

        /// <summary>
        /// The computer DN comes from ADSystemInfo. The branching mirrors GetUserPackages but takes
        /// Computer folders, through isUser false.
        /// </summary>
        static public List<Packages> GetComputerPackages(bool searchForGroups)
        {
            Tracer.LogEntrace(searchForGroups);
            string computerDN = ADSystemInfo.GetInstance().ComputerName;
            List<string> scopeList;
            if (searchForGroups)
                scopeList = GetScopeFolderNameList(getDomainAndOUFromDN(computerDN), string.Empty);
            else
                scopeList = GetScopeFolderNameList(getDomainAndOUFromDN(computerDN), computerDN);
            
            List<Packages> packagesList = new List<Packages>();
            foreach (string folderName in scopeList)
            {
               
                List<string> packageFilesList = GetPackageFilesList(folderName, false, searchForGroups);
                foreach (string packageFile in packageFilesList)
                {
                    packagesList.Add(new Packages(packageFile));
                }
            }
            Tracer.LogExit();
            return packagesList;
        }
        #endregion
    }
}

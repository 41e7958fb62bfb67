using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using ElreVan.Policy.Utilities;
using System.Security.Principal;

namespace ElreVan.Policy.Utilities
{
    public class DomainUtility
    {
        public static void getUserDNAndSid(string userName, string domainName, out string userDN, out string userSid)
        {
            Tracer.LogEntrace(userName, domainName);

            NTAccount account = new NTAccount(domainName, userName);

            SecurityIdentifier sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));

            userSid = sid.ToString();

            // The <SID=...> form binds to the object without needing to know where it sits in the
            // directory tree.
            using (DirectoryEntry deUser = new DirectoryEntry("LDAP://<SID="+userSid+">"))
                userDN = deUser.Properties["DistinguishedName"].Value.ToString(); 

            Tracer.LogExit(userDN, userSid);
        }

        public static void getUserSid(string userName, string domainName, out string userSid)
        {
            Tracer.LogEntrace(userName, domainName);

            NTAccount account = new NTAccount(domainName, userName);

            SecurityIdentifier sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));

            userSid = sid.ToString();

            Tracer.LogExit(userSid);
        }

        /// <summary>
        /// The DNS name fills {0} twice, serving as both server and folder in
        /// \\name\sysvol\name\policies. Errors are traced and swallowed, so callers get null when
        /// the domain cannot be queried.
        /// </summary>
        public static string GetDomainSysVolPoliciesPath()
        {
            Tracer.LogEntrace();
            string sysVolPoliciesUNCPath = null;

            try
            {
                sysVolPoliciesUNCPath = String.Format(@"\\{0}\sysvol\{0}\policies",
                    ADSystemInfo.GetInstance().DomainDNSName);
            }
            catch(Exception e)
            {
                Tracer.Log(e.Message);
            }

            Tracer.LogExit(sysVolPoliciesUNCPath);
            return sysVolPoliciesUNCPath;
        }

        /// <summary>
        /// Compares the local machine name, case-insensitively, with the name that
        /// GetDomainControllerName returns. Only the one controller that FindOne returns is
        /// compared.
        /// </summary>
        public static bool IsThisDomainController()
        {
            Tracer.LogEntrace();

            bool result = false;

            result = System.Environment.MachineName.Equals(GetDomainControllerName(), StringComparison.InvariantCultureIgnoreCase);

            Tracer.LogExit(result);

            return result;
        }

        /// <summary>
        /// Builds the Domain Admins SID from the domain SID and the well-known group type, binds to
        /// that group by SID, and scans its member attribute for a case-insensitive DN match. Only
        /// direct members are found, because membership through nested groups is not expanded.
        /// </summary>
        public static bool IsMemberOfDomainAdmin(string userDistinguishedName)
        {
            Tracer.LogEntrace(userDistinguishedName);

            bool result = false;

            SecurityIdentifier DomainSIDObject;
            // The domain root's objectSid attribute holds the binary domain SID, which is read
            // from offset 0.
            using (Domain domain = Domain.GetCurrentDomain())
            using (DirectoryEntry domainEntry = domain.GetDirectoryEntry())
                DomainSIDObject = new SecurityIdentifier(
                    (Byte[])(domainEntry.Properties["objectSid"].Value), 
                    0
                    );
        
            SecurityIdentifier LocalDomainAdminSIDObject = new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, DomainSIDObject);

            using (DirectoryEntry LocalDomainAdminGroup = new DirectoryEntry(
                "LDAP://<SID=" + LocalDomainAdminSIDObject.Value + ">"
                ))
            foreach (string memberDN in LocalDomainAdminGroup.Properties["member"])
            {
                if (memberDN.Equals(userDistinguishedName, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = true;
                    break;
                }
            }

            Tracer.LogExit(result);

            return result;
        }

        /// <summary>
        /// Locates one controller for the current domain and returns the name attribute of its
        /// directory entry.
        /// </summary>
        public static string GetDomainControllerName()
        {
            Tracer.LogEntrace();
            string name;
            using (DomainController domainController = System.DirectoryServices.ActiveDirectory.DomainController.FindOne(new DirectoryContext(DirectoryContextType.Domain)))
            using (DirectoryEntry domainControllerEntry = domainController.GetDirectoryEntry())
                name = domainControllerEntry.Properties["name"].Value.ToString();
            Tracer.LogExit(name);
            return name;
        }

        /// <summary>
        /// Only whether reading DomainDNSName throws matters, and any exception at all yields
        /// false.
        /// </summary>
        public static bool IsDomainReachable()
        {
            bool result = true;
            Tracer.LogEntrace();
            try
            {
                string dnsName = ADSystemInfo.GetInstance().DomainDNSName;
            }
            catch
            {
                result = false;
            }
            Tracer.LogExit(result);
            return result;
        }
    }
}

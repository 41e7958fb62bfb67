// Stand-in for the Windows ADSystemInfo COM object, which Mono lacks. It reads the domain's
// directory through System.DirectoryServices (here the stand-in in stubs/System.DirectoryServices,
// on the LDIF file named by MASSDEPLOYER_DIRECTORY). Reading DomainDNSName or ComputerName throws
// when there is no directory, as the real object does off the domain.
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

namespace ElreVan.Policy.Utilities
{
    public class ADSystemInfoClass : IADsADSystemInfo
    {
        /// <summary>
        /// E.g. "DC=corp,DC=example" gives "corp.example".
        /// </summary>
        public string DomainDNSName
        {
            get
            {
                string domainDN = (string)Domain.GetCurrentDomain().GetDirectoryEntry().Properties["distinguishedName"].Value;
                return string.Join(".", domainDN.Replace("DC=", "").Replace("dc=", "").Split(','));
            }
        }

        /// <summary>
        /// The distinguished name of the computer entry named like this machine: COMPUTERNAME,
        /// else Environment.MachineName.
        /// </summary>
        public string ComputerName
        {
            get
            {
                string machineName = Environment.GetEnvironmentVariable("COMPUTERNAME") ?? Environment.MachineName;
                DirectorySearcher searcher = new DirectorySearcher(Domain.GetCurrentDomain().GetDirectoryEntry(), "(objectCategory=computer)");
                foreach (SearchResult computer in searcher.FindAll())
                {
                    if (machineName.Equals((string)computer.Properties["name"][0], StringComparison.OrdinalIgnoreCase))
                        return (string)computer.Properties["distinguishedName"][0];
                }
                throw new InvalidOperationException("The directory holds no computer named " + machineName);
            }
        }

        public string UserName { get { throw new NotSupportedException(); } }
        public string SiteName { get { throw new NotSupportedException(); } }
        public string DomainShortName { get { throw new NotSupportedException(); } }
        public string ForestDNSName { get { throw new NotSupportedException(); } }
        public string PDCRoleOwner { get { throw new NotSupportedException(); } }
        public string SchemaRoleOwner { get { throw new NotSupportedException(); } }
        public bool IsNativeMode { get { throw new NotSupportedException(); } }
        public string GetAnyDCName() { throw new NotSupportedException(); }
        public string GetDCSiteName(string szServer) { throw new NotSupportedException(); }
        public object GetTrees() { throw new NotSupportedException(); }
        public void RefreshSchemaCache() { throw new NotSupportedException(); }
    }
}

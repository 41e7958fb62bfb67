/*
 * Searches Active Directory with an LDAP filter and returns the distinguished name of each object
 * it finds. When no search root is given, the search starts at the current domain's root.
 * Otherwise it starts at an LDAP path built from the supplied distinguished name.
 */
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using ElreVan.Policy.Utilities;
using System.DirectoryServices;
using System.Security.AccessControl;


namespace ElreVan.Policy
{
    public class ActiveDirectoryUtility
    {
        /// <summary>
        /// Returns one entry per result, in result order. Indexing [0] requires every result to
        /// carry a distinguishedName value.
        /// </summary>
        public static List<string> GetObjectDNList(string searchRoot, string filter)
        {
            Tracer.LogEntrace(searchRoot, filter);

            List<string> DNList = new List<string>();
            DirectoryEntry searchRootDE;
            if (searchRoot == null)
            {
                searchRootDE = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().GetDirectoryEntry();
            }
            else
            {
                searchRootDE = new DirectoryEntry(GetLDAPPathFromDN(searchRoot));
            }

            // The chained using statements dispose the root entry, the searcher and the result
            // collection once the loop finishes.
            using (searchRootDE)
            using (DirectorySearcher search = new System.DirectoryServices.DirectorySearcher(searchRootDE, filter))
            using (SearchResultCollection results = search.FindAll())
            foreach (SearchResult result in results)
            {
                DNList.Add(result.Properties["distinguishedName"][0].ToString());
            }

            Tracer.LogExit();
            return DNList;
        }

        public static string GetLDAPPathFromDN(string disitinguishedName)
        {
            return "LDAP://" + disitinguishedName;
        }
    }
}

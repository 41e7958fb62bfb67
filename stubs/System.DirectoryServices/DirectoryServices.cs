// Stand-in for the members of System.DirectoryServices that this project calls. Windows binds
// them to the domain's Active Directory; Mono cannot bind the serverless paths the project builds.
// Here the directory is an LDIF file named by the environment variable MASSDEPLOYER_DIRECTORY.
// Nothing holds a connection, since the file is read anew at every call, so Dispose has nothing
// to release.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.DirectoryServices
{
    /// <summary>
    /// One attribute's values; Value is null with none, the value with one, an array with more.
    /// </summary>
    public class PropertyValueCollection : List<object>
    {
        public object Value
        {
            get { return Count == 0 ? null : Count == 1 ? this[0] : ToArray(); }
        }
    }

    /// <summary>
    /// An entry's attributes by name, case-insensitively; an attribute it lacks has no values.
    /// </summary>
    public class PropertyCollection
    {
        private readonly Dictionary<string, PropertyValueCollection> attributes =
            new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                PropertyValueCollection values;
                if (!attributes.TryGetValue(propertyName, out values))
                {
                    values = new PropertyValueCollection();
                    attributes.Add(propertyName, values);
                }
                return values;
            }
        }
    }

    public class DirectoryEntry : System.ComponentModel.Component
    {
        private readonly PropertyCollection properties;

        /// <summary>
        /// Binds "LDAP://" + a distinguished name to that entry of the directory; throws when the
        /// directory has no such entry.
        /// </summary>
        public DirectoryEntry(string path)
        {
            string dn = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path;
            foreach (PropertyCollection entry in LdifFile.Read())
            {
                if (string.Equals((string)entry["distinguishedName"].Value, dn, StringComparison.OrdinalIgnoreCase))
                    properties = entry;
            }
            if (properties == null)
                throw new InvalidOperationException("There is no such object on the server: " + path);
        }

        internal DirectoryEntry(PropertyCollection properties)
        {
            this.properties = properties;
        }

        public PropertyCollection Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// The most specific objectClass, which LDIF lists last.
        /// </summary>
        public string SchemaClassName
        {
            get
            {
                PropertyValueCollection classes = properties["objectClass"];
                return (string)classes[classes.Count - 1];
            }
        }
    }

    public class SearchResult
    {
        private readonly PropertyCollection properties;

        internal SearchResult(PropertyCollection properties)
        {
            this.properties = properties;
        }

        public PropertyCollection Properties
        {
            get { return properties; }
        }
    }

    public class SearchResultCollection : List<SearchResult>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Searches the subtree of its root with one equality filter such as "(objectcategory=computer)".
    /// </summary>
    public class DirectorySearcher : System.ComponentModel.Component
    {
        private readonly DirectoryEntry searchRoot;
        private readonly string filter;

        public DirectorySearcher(DirectoryEntry searchRoot, string filter)
        {
            this.searchRoot = searchRoot;
            this.filter = filter;
        }

        public SearchResultCollection FindAll()
        {
            string[] assertion = filter.Trim('(', ')').Split(new char[] { '=' }, 2);
            string rootDN = (string)searchRoot.Properties["distinguishedName"].Value;
            SearchResultCollection results = new SearchResultCollection();
            foreach (PropertyCollection entry in LdifFile.Read())
            {
                string dn = (string)entry["distinguishedName"].Value;
                bool underRoot = dn.Equals(rootDN, StringComparison.OrdinalIgnoreCase)
                    || dn.EndsWith("," + rootDN, StringComparison.OrdinalIgnoreCase);
                if (underRoot && entry[assertion[0]].Exists(value => string.Equals((string)value, assertion[1], StringComparison.OrdinalIgnoreCase)))
                    results.Add(new SearchResult(entry));
            }
            return results;
        }
    }

    /// <summary>
    /// Reads the LDIF file anew at every call: entries are separated by blank lines, each line is
    /// "attribute: value", lines starting with '#' are comments. An entry without
    /// distinguishedName or name gets them from its dn, as the directory does.
    /// </summary>
    internal static class LdifFile
    {
        internal static List<PropertyCollection> Read()
        {
            string path = Environment.GetEnvironmentVariable("MASSDEPLOYER_DIRECTORY");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("No domain: MASSDEPLOYER_DIRECTORY is not set.");

            List<PropertyCollection> entries = new List<PropertyCollection>();
            PropertyCollection entry = null;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0)
                {
                    entry = null;
                    continue;
                }
                if (line.StartsWith("#"))
                    continue;

                int colon = line.IndexOf(':');
                string attribute = line.Substring(0, colon);
                string value = line.Substring(colon + 1).Trim();
                if (entry == null)
                {
                    entry = new PropertyCollection();
                    entries.Add(entry);
                }
                entry[attribute].Add(value);
            }

            foreach (PropertyCollection complete in entries)
            {
                string dn = (string)complete["dn"].Value;
                if (complete["distinguishedName"].Count == 0)
                    complete["distinguishedName"].Add(dn);
                if (complete["name"].Count == 0)
                    complete["name"].Add(dn.Substring(dn.IndexOf('=') + 1).Split(',')[0]);
            }
            return entries;
        }
    }
}

namespace System.DirectoryServices.ActiveDirectory
{
    public enum DirectoryContextType
    {
        Domain
    }

    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType)
        {
        }
    }

    /// <summary>
    /// The domain is the directory's entry of category domain.
    /// </summary>
    public class Domain : IDisposable
    {
        private readonly DirectoryEntry entry;

        private Domain(DirectoryEntry entry)
        {
            this.entry = entry;
        }

        public static Domain GetCurrentDomain()
        {
            foreach (PropertyCollection candidate in LdifFile.Read())
            {
                if (string.Equals((string)candidate["objectCategory"].Value, "domain", StringComparison.OrdinalIgnoreCase))
                    return new Domain(new DirectoryEntry(candidate));
            }
            throw new InvalidOperationException("The directory holds no domain.");
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return entry;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The domain controller is the computer in the OU Domain Controllers.
    /// </summary>
    public class DomainController : IDisposable
    {
        private readonly DirectoryEntry entry;

        private DomainController(DirectoryEntry entry)
        {
            this.entry = entry;
        }

        public static DomainController FindOne(DirectoryContext context)
        {
            foreach (SearchResult computer in new DirectorySearcher(Domain.GetCurrentDomain().GetDirectoryEntry(), "(objectCategory=computer)").FindAll())
            {
                if (((string)computer.Properties["distinguishedName"].Value).IndexOf(",OU=Domain Controllers,", StringComparison.OrdinalIgnoreCase) >= 0)
                    return new DomainController(new DirectoryEntry(computer.Properties));
            }
            throw new InvalidOperationException("No domain controller in the directory.");
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return entry;
        }

        public void Dispose()
        {
        }
    }
}

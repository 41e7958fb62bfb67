/*
 * Models a directory object that packages are assigned to: its target type, its distinguished name
 * and the configuration type a package applies to, and the share folder name built from them. It
 * can be built from explicit values, from a directory entry whose schema class picks the type, or
 * by parsing a target folder name together with the name of a configuration folder inside it.
 * FolderName joins type and DN with an underscore, and the parsing constructor splits at the first
 * underscore, so the two round-trip because none of the target type names handled here contain an
 * underscore.
 */
using System;
using System.DirectoryServices;
using ElreVan.Policy.Utilities;

namespace ElreVan.Policy
{
    /// <summary>
    /// A directory object that packages are assigned to. On the share its folder is named
    /// "&lt;TargetType&gt;_&lt;DN&gt;" and holds one folder per ConfigurationType.
    /// </summary>
    public class Target
    {
        private TargetType type;
        private ConfigurationType confType;
        private string dn;

        public TargetType Type
        {
            get { return type; }
            set { type = value; }
        }

        public ConfigurationType ConfType
        {
            get { return confType; }
            set { confType = value; }
        }

        public string DN
        {
            get { return dn; }
            set { dn = value; }
        }

        public string FolderName
        {
            // E.g. type OU and DN "OU=rnd,DC=corp" give "OU_OU=rnd,DC=corp"; the DN goes in as is,
            // with its commas and equals signs.
            get { return Type.ToString() + "_" + DN; }
        }

        public Target(ConfigurationType confType, TargetType type, string dn)
        {
            this.ConfType = confType;
            this.Type = type;
            this.DN = dn;
        }

        /// <summary>
        /// This constructor never sets ConfType, so it keeps the enum's default value.
        /// </summary>
        public Target(DirectoryEntry entry)
        {
            Tracer.LogEntrace(entry.SchemaClassName);
            this.DN = entry.Properties["distinguishedName"].Value.ToString();
            // Schema class names are matched case-sensitively; any other class, such as a
            // container, throws NotSupportedException instead of giving a target.
            switch (entry.SchemaClassName)
            {
                case "domainDNS":
                    this.Type = TargetType.Domain;
                    break;
                case "organizationalUnit":
                    this.Type = TargetType.OU;
                    break;
                case "group":
                    this.Type = TargetType.Group;
                    break;
                case "computer":
                    this.Type = TargetType.Computer;
                    break;
                case "user":
                    this.Type = TargetType.User;
                    break;
                default:
                    throw new NotSupportedException("No target type for the schema class " + entry.SchemaClassName);
            }
            Tracer.LogExit(this.FolderName);
        }

        /// <summary>
        /// Parses a target folder name such as "OU_OU=rnd,DC=corp,DC=example" and the name of the
        /// configuration folder inside it.
        /// </summary>
        public Target(string targetFolderName, string configurationFolderName)
        {
            Tracer.LogEntrace(targetFolderName, configurationFolderName);
            // Only the first underscore separates, so an underscore inside the DN stays part of
            // DN; a name with no underscore gives -1 here, and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int separator = targetFolderName.IndexOf('_');
            // The type part is parsed case-sensitively, matching what FolderName writes, while the
            // configuration folder name is parsed ignoring case, so "computer" gives
            // ConfigurationType.Computer.
            this.Type = (TargetType)Enum.Parse(typeof(TargetType), targetFolderName.Substring(0, separator));
            this.DN = targetFolderName.Substring(separator + 1);
            this.ConfType = (ConfigurationType)Enum.Parse(typeof(ConfigurationType), configurationFolderName, true);
            Tracer.LogExit(this.FolderName);
        }
    }
}

/*
 * The localRepository configuration section: the metadata of this host, which names it to the
 * repository.
 *   <localRepository><hostMetadata hostName="..."/></localRepository>
 */
using System.Configuration;

namespace ESB
{
    /// <summary>
    /// The as cast yields null when the section is not declared in the configuration file or is
    /// declared with a different handler type, so callers of GetSection must check for null.
    /// </summary>
    public sealed class LocalRepositorySection : ConfigurationSection
    {
        public const string SectionName = "localRepository";

        public static LocalRepositorySection GetSection
        {
            get { return ConfigurationManager.GetSection(SectionName) as LocalRepositorySection; }
        }

        /// <summary>
        /// IsRequired means that loading a localRepository section without a hostMetadata element
        /// raises a configuration error.
        /// </summary>
        [ConfigurationProperty("hostMetadata", IsRequired = true)]
        public HostMetadataElement HostMetadata
        {
            get { return (HostMetadataElement)base["hostMetadata"]; }
        }
    }

    public sealed class HostMetadataElement : ConfigurationElement
    {
        [ConfigurationProperty("hostName", IsRequired = true)]
        public string HostName
        {
            get { return (string)base["hostName"]; }
            set { base["hostName"] = value; }
        }
    }
}

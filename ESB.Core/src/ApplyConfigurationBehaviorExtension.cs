/*
 * Exposes the post-configuration extensions to WCF configuration under the element name
 * applyConfiguration. The element has an enable attribute that defaults to true and a nested
 * extensions collection. CreateBehavior hands the collection and the flag to a new
 * ApplyConfigurationBehavior.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Configuration;
using System.ServiceModel.Administration;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace ESB
{
    /// <summary>
    /// Apply SMAPI (Service Model Administration API) configurations
    /// </summary>
    public class ApplyConfigurationBehaviorExtension : BehaviorExtensionElement
    {
        public const string ExtensionName = "applyConfiguration";

        protected override object CreateBehavior()
        {
            // The behavior holds the element's own collection object together with the current
            // value of the flag.
            return new ApplyConfigurationBehavior(Extensions, Enable);
        }

        public override Type BehaviorType
        {
            get { return typeof(ApplyConfigurationBehavior); }
        }

        [ConfigurationProperty("enable", IsRequired = false, DefaultValue = true)]
        public bool Enable
        {
            get { return (bool)base["enable"]; }
            set { base["enable"] = value; }
        }

        [ConfigurationProperty("extensions", IsRequired = false)]
        [ConfigurationCollection(typeof(ApplyConfigurationElementCollection))]
        public ApplyConfigurationElementCollection Extensions
        {
            get { return base["extensions"] as ApplyConfigurationElementCollection; }
        }
    }
}

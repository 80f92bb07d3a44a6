/*
 * Describes one post-configuration entry: a required type name that also serves as its key, plus
 * any other attributes written on the element.
 */
using System;
using System.Configuration;
using System.Collections.Specialized;

namespace ESB
{
    public class ApplyConfigurationElement : ConfigurationElement
    {
        const string _type = "type";
        
        private NameValueCollection _parameters = new NameValueCollection();

        /// <summary>
        /// Returning true marks an unrecognized attribute as handled, so it is kept as a name/value
        /// pair in Parameters instead of failing the configuration load.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            _parameters.Add(name, value);
            return true;
        }

        public NameValueCollection Parameters
        {
            get { return _parameters; }
        }

        [ConfigurationProperty(_type, IsRequired = true, IsKey = true, DefaultValue = null)]
        public string Type
        {
            get { return (string)this[_type]; }
            set
            {
                // Null is rejected, so a set Type is never null.
                if (value == null)
                    throw new ArgumentNullException("value");

                this[_type] = value;
            }
        }
    }
}

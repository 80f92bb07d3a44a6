/*
 * Keys configured apply-configuration entries by their type attribute, so entries are looked up
 * and removed by type name.
 */
using System;
using System.Configuration;

namespace ESB
{
    public class ApplyConfigurationElementCollection : AnyElementCollection<ApplyConfigurationElement>
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ApplyConfigurationElement)element).Type;
        }
    }
}

/*
 * Configuration section whose content is a complete configuration document. When the section is
 * read, it skips ahead to the nested appSettings element and loads it into a private
 * AppSettingsSection. The loading is done by invoking the non-public DeserializeElement method
 * through reflection.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;


namespace ESB
{
    public sealed class AppSettingsSectionHelper : ConfigurationSection
    {
        public AppSettingsSection AppSettings
        {
            get { return _appSettings; }
        }

        protected override void DeserializeSection(XmlReader reader)
        {
            MethodInfo methodInfoDeserializeElement = typeof(ConfigurationSection).GetMethod("DeserializeElement", BindingFlags.NonPublic | BindingFlags.Instance);
            // The wrapped content must start with a configuration element; ReadToFollowing then
            // skips everything before appSettings.
            reader.ReadStartElement("configuration");
            reader.ReadToFollowing("appSettings");
            reader.MoveToContent();
            methodInfoDeserializeElement.Invoke(_appSettings, new object[] { reader, false });
            reader.ReadEndElement();
            reader.ReadEndElement();
        }

        private AppSettingsSection _appSettings = new AppSettingsSection();
    }
}

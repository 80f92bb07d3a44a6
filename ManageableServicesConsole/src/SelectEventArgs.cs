/*
 * Plain data types shared across the console. SelectEventArgs carries a selection flag with an id,
 * a name and any tag object. ContentTag is XML-serializable under the root element "ContentTag"
 * and pairs a content type with an optional id and a tag string. ServiceInfo is a string-based
 * summary of a service, used to find or build its topic, service and version nodes.
 */
using System;
using System.Xml.Serialization;
using ManageableServicesConsole.ApplicationModel;

namespace ManageableServicesConsole
{
    public class SelectEventArgs : EventArgs
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        private string _id;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Object Tag { get; set; }
    }


    [XmlRoot(ElementName = "ContentTag")]
    public class ContentTag
    {
        public ContentTypes Type { get; set; }
        /// <summary>
        /// Nullable, so a content tag can exist without an id.
        /// </summary>
        public Guid? Id { get; set; }
        public string Tag { get; set; }
    }

    
    public class ServiceInfo
    {
        /// <summary>
        /// Compared with a version node's ServiceId when SnapInHelper looks for an existing version
        /// node.
        /// </summary>
        public String Id { get; set; }
        public String Name { get; set; }
        public String Topic { get; set; }
        public String Version { get; set; }
        public String BaseAddresses { get; set; }
        public String CreatedDT { get; set; }
        public String UpdatedDT { get; set; }
        public AuthoringType AuthoringType { get; set; }
        public String Description { get; set; }
        public bool IsTemplate { get; set; }
                
        /// <summary>
        /// Selection flag kept alongside the service data; it is not a property of the service
        /// itself.
        /// </summary>
        public bool IsSelected { get; set; }
    }

}

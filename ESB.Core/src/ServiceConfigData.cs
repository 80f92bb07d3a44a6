/*
 * The configuration data of one ESB service that its host hands to the service: its name and its
 * XSLT (mediators) and WSDL resources.
 */
using System;

namespace ESB
{
    [Serializable]
    public class ServiceConfigData
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _xslt;
        public string Xslt
        {
            get { return _xslt; }
            set { _xslt = value; }
        }
        private string _wsdl;
        public string Wsdl
        {
            get { return _wsdl; }
            set { _wsdl = value; }
        }
    }
}

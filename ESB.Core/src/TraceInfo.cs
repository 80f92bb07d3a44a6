namespace ESB
{
    /// <summary>
    /// The WCF trace and message-logging settings of an application domain
    /// </summary>
    public class TraceInfo
    {
        public bool LogMalformedMessages { get; set; }
        public bool LogMessagesAtServiceLevel { get; set; }
        public bool LogMessagesAtTransportLevel { get; set; }
        public string TraceLevel { get; set; }
    }
}

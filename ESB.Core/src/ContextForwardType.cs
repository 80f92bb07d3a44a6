namespace ESB
{
    /// <summary>
    /// Which messages of a service keep the instanceId of their context
    /// </summary>
    public enum ContextForwardType
    {
        None,
        ReceiveOnly,
        SendOnly,
        ReceiveSendAll
    }
}

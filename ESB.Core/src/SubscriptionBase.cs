namespace ESB
{
    /// <summary>
    /// A subscription named in the subscribe behavior's topic as subscription:TypeName; its Topic
    /// is the XPath condition on the context's topic property.
    /// </summary>
    public abstract class SubscriptionBase
    {
        public abstract string Topic { get; }
    }
}

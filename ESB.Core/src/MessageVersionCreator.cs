/*
 * Maps a MessageVersionModes value to the matching WCF MessageVersion, so a mode kept as an enum
 * can choose the version of a message that a mediator builds. Each named mode returns the version
 * of the same name, and Null falls to the default branch.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ESB
{
    /// <summary>
    /// The message versions a mediator can create, one per MessageVersion
    /// </summary>
    public enum MessageVersionModes
    {
        Default,
        None,
        Soap11,
        Soap11WSAddressing10,
        Soap11WSAddressingAugust2004,
        Soap12,
        Soap12WSAddressing10,
        Soap12WSAddressingAugust2004,
        Null
    }

    public static class MessageVersionCreator
    {
        /// <summary>
        /// Gives the MessageVersion of a mode; Null gives the version of the incoming message.
        /// </summary>
        public static MessageVersion Create(MessageVersionModes mode)
        {
            switch (mode)
            {
                case MessageVersionModes.Default: return MessageVersion.Default;
                case MessageVersionModes.None: return MessageVersion.None;
                case MessageVersionModes.Soap11: return MessageVersion.Soap11;
                case MessageVersionModes.Soap11WSAddressing10: return MessageVersion.Soap11WSAddressing10;
                case MessageVersionModes.Soap11WSAddressingAugust2004: return MessageVersion.Soap11WSAddressingAugust2004;
                case MessageVersionModes.Soap12: return MessageVersion.Soap12;
                case MessageVersionModes.Soap12WSAddressing10: return MessageVersion.Soap12WSAddressing10;
                case MessageVersionModes.Soap12WSAddressingAugust2004: return MessageVersion.Soap12WSAddressingAugust2004;
                // Null and any value outside the enum, such as (MessageVersionModes)42, reach this
                // branch and take the version of the message being processed. It therefore needs a
                // current OperationContext, which exists only while a service operation runs.
                default: return OperationContext.Current.IncomingMessageVersion;
            }
        }
    }
}

/*
 * Wraps a WCF MessageVersion so a list control can hold it and show its envelope version as the
 * item text.
 */
using System.ServiceModel.Channels;

namespace MediatorActivityLibrary.Forms
{
    public class MessageVersionItem
    {
        public MessageVersion version { get; set; }

        public MessageVersionItem(MessageVersion version)
        {
            this.version = version;
        }

        public override string ToString()
        {
            return version.Envelope.ToString();
        }
    }
}

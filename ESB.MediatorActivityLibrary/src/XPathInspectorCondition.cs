/*
 * Condition that reports whether the XPathInspector's MessageInput matches its XPath, choosing how
 * to test by MatchElement. None always matches; Root, Header and Body run an XPathMessageFilter;
 * every other kind compares a header value through WfHelpers. Any activity that is not an
 * XPathInspector yields false.
 */
using System;
using System.Xml;
using System.Workflow.ComponentModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using ESB;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// XPathInspectorCondition: evaluates the XPathInspector's XPath against its input message
    /// </summary>
    public class XPathInspectorCondition : ActivityCondition
    {
        public override bool Evaluate(Activity activity, IServiceProvider provider)
        {
            bool result = false;
            var inspector = activity as XPathInspector;
            if (inspector != null)
            {
                if (inspector.MatchElement == MatchElementType.None)
                {
                    result = true;
                }
                else if (inspector.MatchElement == MatchElementType.Root ||
                         inspector.MatchElement == MatchElementType.Header ||
                         inspector.MatchElement == MatchElementType.Body)
                {
                    XPathMessageContextExtensions context = new XPathMessageContextExtensions();
                    foreach (var nsb in inspector.Namespaces)
                    {
                        var prefix = nsb.ParameterName;
                        var ns = (string)nsb.Value;
                        // Each binding maps its ParameterName as the prefix and its Value as the
                        // namespace URI, and an entry missing either one is ignored.
                        if (!string.IsNullOrEmpty(prefix) && !string.IsNullOrEmpty(ns))
                        {
                            context.AddNamespace(prefix, ns);
                        }
                    }

                    XPathMessageFilter messageFilter = new XPathMessageFilter(inspector.XPath, context);
                    if (inspector.MatchElement == MatchElementType.Header)
                    {
                        // Matching the Message itself lets the filter look only at its headers, so
                        // the message is neither buffered nor consumed.
                        result = messageFilter.Match(inspector.MessageInput);
                    }
                    else
                    {
                        using (var messageBuffer = inspector.MessageInput.CreateBufferedCopy(int.MaxValue))
                        {
                            // Buffering reads the original message, which can then no longer be
                            // used, so MessageInput is replaced with a fresh copy for the
                            // activities that follow. Passing int.MaxValue sets no limit on the
                            // buffered size.
                            inspector.MessageInput = messageBuffer.CreateMessage();
                            if (inspector.MessageInput.Version == MessageVersion.None)
                            {
                                // With MessageVersion.None there is no SOAP envelope, so the XPath
                                // runs against a document built from a second copy's body contents
                                // instead of against the buffer.
                                var document = new XmlDocument();
                                document.Load(messageBuffer.CreateMessage().GetReaderAtBodyContents());
                                result = messageFilter.Match(document.CreateNavigator());
                            }
                            else
                            {
                                result = messageFilter.Match(messageBuffer);
                            }
                        }
                    }
                    messageFilter.TrimToSize();
                }
                else
                {
                    // match element from the message headers ...
                    result = WfHelpers.CompareValueInHeaders(inspector.MessageInput.Headers, inspector.XPath, inspector.MatchElement);
                }
            }
            return result;
        }
    }
}

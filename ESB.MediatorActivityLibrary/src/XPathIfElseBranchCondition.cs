/*
 * Condition that decides whether an XPathIfElseBranch runs. It reads the message from the
 * XPathIfElse that owns the execution context, and it reads the XPath, namespace bindings and
 * MatchElement from the branch. None always matches, while Root, Header and Body are tested with
 * an XPathMessageFilter. Any other MatchElement compares a header value through
 * WfHelpers.CompareValueInHeaders. Any other provider or activity type gives false.
 */
using System;
using System.Linq;
using System.Xml;
using System.Workflow.ComponentModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using ESB;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// XPathIfElseBranchCondition
    /// </summary>
    public class XPathIfElseBranchCondition : ActivityCondition
    {
        /// <summary>
        /// Evaluate
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public override bool Evaluate(Activity activity, IServiceProvider provider)
        {
            bool result = false;
            var executionContext = provider as ActivityExecutionContext;
            if (executionContext != null)
            {
                var ifElse = executionContext.Activity as XPathIfElse;
                var ifElseBranch = activity as XPathIfElseBranch;
                if (ifElse != null && ifElseBranch != null)
                {
                    if (ifElseBranch.MatchElement == MatchElementType.None)
                    {
                        // A branch with MatchElement None matches unconditionally and needs no
                        // XPath, which the validator also allows.
                        result = true;
                    }
                    else if (ifElseBranch.MatchElement == MatchElementType.Root ||
                             ifElseBranch.MatchElement == MatchElementType.Header ||
                             ifElseBranch.MatchElement == MatchElementType.Body)
                    {
                        // Optional context to use in conjunction with the XPathMessageFilter.
                        XPathMessageContextExtensions context = new XPathMessageContextExtensions();
                        foreach (var nsb in ifElseBranch.Namespaces)
                        {
                            var prefix = nsb.ParameterName;
                            var ns = (string)nsb.Value;
                            // Bindings with an empty prefix or namespace are skipped, so they
                            // never reach the XPath namespace context.
                            if (string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(ns))
                            {
                                // skip process !
                                continue;
                            }
                            else
                            {
                                context.AddNamespace(prefix, ns);
                            }
                        }

                        // the messageFilter variable represents the object we're using to examine. We bind it to the XPath expression in the XPathIfElseBranch
                        XPathMessageFilter messageFilter = new XPathMessageFilter(ifElseBranch.XPath, context);
                        if (ifElseBranch.MatchElement == MatchElementType.Header)
                        {
                            // Header matching uses Match(Message), which evaluates against the
                            // headers without reading the body, so the message needs no buffering
                            // here.
                            result = messageFilter.Match(ifElse.Message);
                        }
                        else
                        {
                            // Root and Body matching need the body, which can be read only once.
                            // The message is therefore buffered, and the owner's Message is
                            // replaced with a fresh copy before matching.
                            using (var messageBuffer = ifElse.Message.CreateBufferedCopy(int.MaxValue))
                            {
                                ifElse.Message = messageBuffer.CreateMessage();
                                // For a message with MessageVersion.None, the body contents are
                                // loaded into an XmlDocument and the filter runs over its
                                // navigator. For other versions, the filter matches the buffer
                                // directly.
                                if (ifElse.Message.Version == MessageVersion.None)
                                {
                                    // hack: we need to rehydrate the buffered message ...
                                    var reader = messageBuffer.CreateMessage().GetReaderAtBodyContents();
                                    var document = new XmlDocument();
                                    document.Load(reader);
                                    var navigator = document.CreateNavigator();
                                    result = messageFilter.Match(navigator);
                                }
                                else
                                {
                                    result = messageFilter.Match(messageBuffer);
                                }
                            }
                        }
                        // Releases spare internal capacity of the filter once matching is done.
                        messageFilter.TrimToSize();
                    }
                    else
                    {
                        // match element from Request or Response header ...
                        result = WfHelpers.CompareValueInHeaders(ifElse.Message.Headers, ifElseBranch.XPath, ifElseBranch.MatchElement);
                    }
                }
            }
            return result;
        }
    }
}

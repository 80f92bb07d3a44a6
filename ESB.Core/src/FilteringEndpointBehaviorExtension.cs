/*
 * Configuration elements that turn endpoint behavior entries into FilteringEndpointBehavior
 * instances. The filter element takes a raw XPath of at most 1024 characters. The subscribe
 * element takes a topic and turns it into a condition on the topic property of the WS context
 * header. XPathMessageContextExtensions supplies the _wsc prefix that the subscribe XPath uses,
 * while the s12 prefix comes from the base XPathMessageContext.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Configuration;
using System.Configuration.Provider;
using System.Diagnostics;

namespace ESB
{
	public class FilteringEndpointBehaviorExtension : BehaviorExtensionElement
	{
		public const string ExtensionName = "filter";

		protected override object CreateBehavior()
		{
			EsbTrace.Event(TraceEventType.Verbose, TraceCode.Subscribe, "Address filter for xpath='{0}'", XPath);

			return new FilteringEndpointBehavior(XPath, Enable);
		}

		public override Type BehaviorType
		{
			get { return typeof(FilteringEndpointBehavior);}
		}

		[ConfigurationProperty("xpath", DefaultValue = "", IsRequired = true), StringValidator(MaxLength = 1024)]
		public string XPath
		{
			get { return (string)base["xpath"]; }
			set { base["xpath"] = value; }
		}

		[ConfigurationProperty("enable", DefaultValue = true, IsRequired = false)]
		public bool Enable
		{
			get { return (bool)base["enable"]; }
			set { base["enable"] = value; }
		}
	}

	public class SubscribeEndpointBehaviorExtension : BehaviorExtensionElement
	{
		public const string ExtensionName = "subscribe";

		public override Type BehaviorType
		{
			get { return typeof(FilteringEndpointBehavior); }
		}
		protected override object CreateBehavior()
		{
			// A topic of the form subscription:TypeName is resolved by creating that
			// SubscriptionBase type and taking its Topic. Any other value is used as the XPath
			// condition as it stands.
			string topic = Topic;
			if (Topic.StartsWith("subscription:"))
			{
				// <add name="subscribe" topic="subscription:ESB.Tests.TestPetOrderSubscription`2[[ESB.Tests.PetOrder, ESB.Tests], [ESB.Tests.PetOrder, ESB.Tests]], ESB.Tests"/>
				var part = Topic.Split(':');
				// Split breaks on every colon, so a type name that itself contains a colon yields
				// more than two parts and is rejected.
				if (part.Length != 2)
					throw new Exception(string.Format("The topic=\"{0}\" is not valid in the subscribe behavior", Topic));

				var type = Type.GetType(part[1], false);
				if (type == null)
					throw new Exception(string.Format("Failed to load a type from the topic=\"{0}\" in the subscribe behavior", Topic));

				// The type needs a public parameterless constructor; a type that does not derive
				// from SubscriptionBase gives null here.
				var subscription = Activator.CreateInstance(type) as SubscriptionBase;
				if (subscription == null)
					throw new Exception(string.Format("Failed to create a subscription instance from the topic=\"{0}\" in the subscribe behavior", Topic));

				// The resolved topic lets the XPath below use the subscription's own condition text;
				// the configuration property stays as loaded, since it is read-only then.
				topic = subscription.Topic;
			}

			// Build context filter for the subscribe
			var xpath = string.Format(@"/s12:Envelope/s12:Header/_wsc:Context/_wsc:Property[@name='topic' and ({0})]", topic);
			var filter = new XPathMessageFilter(xpath, new XPathMessageContextExtensions());
			EsbTrace.Event(TraceEventType.Verbose, TraceCode.Subscribe, "Subscribe an address filter for xpath='{0}'", xpath);

			return new FilteringEndpointBehavior(filter, Enable);
		}

		[ConfigurationProperty("topic", DefaultValue = "", IsRequired = true)]
		public string Topic
		{
			get { return (string)base["topic"]; }
			set { base["topic"] = value; }
		}

		[ConfigurationProperty("enable", DefaultValue = true, IsRequired = false)]
		public bool Enable
		{
			get { return (bool)base["enable"]; }
			set { base["enable"] = value; }
		}
	}

	public class XPathMessageContextExtensions : XPathMessageContext
	{
		public XPathMessageContextExtensions()
		{
			this.AddNamespace("_wsc", "http://schemas.microsoft.com/ws/2006/05/context");
		}
		public override System.Xml.Xsl.IXsltContextFunction ResolveFunction(string prefix, string name, System.Xml.XPath.XPathResultType[] argTypes)
		{
			return base.ResolveFunction(prefix, name, argTypes);
		}
	}
}

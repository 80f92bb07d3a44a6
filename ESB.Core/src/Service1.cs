/*
 * Implements the generic message contract only so a proxy can be generated; every call to
 * ProcessMessage throws NotSupportedException.
 */
using System.ServiceModel.Channels;
using System;
using System.Workflow.Runtime;
using System.Workflow.Runtime.Hosting;
using System.ServiceModel;

namespace ESB
{
	/// <summary>
	/// This is no meaningful purpose, but the sample project wants proxy-able contractable.
	/// DO NOT use this service anywhere.
	/// </summary>
	public class Service1 : IGenericContract
	{
		public Message ProcessMessage(Message message)
		{
			throw new NotSupportedException();
		}
	}
}

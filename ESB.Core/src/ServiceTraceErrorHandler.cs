/*
 * Service error handler that traces the message of each unhandled exception, preferring the inner
 * exception's message, and indents continuation lines by two spaces. It leaves the fault unchanged
 * and returns true, marking the error as handled.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.Workflow.Runtime;
using System.Diagnostics;

namespace ESB
{
	public class ServiceTraceErrorHandler : IErrorHandler
	{
		#region IErrorHandler Members

		public void ProvideFault(Exception error, System.ServiceModel.Channels.MessageVersion version, ref System.ServiceModel.Channels.Message fault)
		{
		}

		public bool HandleError(Exception error)
		{
			// Trace the real message if there are any inner exception.
			Trace.WriteLine((error.InnerException == null ? error.Message : error.InnerException.Message).Replace("\n", "\n  "));
			
			return true;
		}

		#endregion
	}
}

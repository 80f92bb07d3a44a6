/*
 * Workflow loader that writes one trace line for each workflow instance it creates, whether from a
 * compiled type or from XOML with a rules reader. It then passes creation unchanged to the default
 * loader.
 */
using System;
using System.Linq;
using System.Workflow.Runtime.Hosting;
using System.Diagnostics;
using System.Xml;
using System.Workflow.Runtime;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;

namespace ESB
{	
	public class DynamicRuleWorkflowLoader : DefaultWorkflowLoaderService
	{
		protected override Activity CreateInstance(Type workflowType)
		{
			Trace.WriteLine(string.Format("DynamicRuleWorkflowLoader.CreateInstance={0}", workflowType.FullName));
			return base.CreateInstance(workflowType);
		}
		protected override Activity CreateInstance(XmlReader workflowDefinitionReader, XmlReader rulesReader)
		{
			Trace.WriteLine("DynamicRuleWorkflowLoader.CreateInstance from xoml");
			return base.CreateInstance(workflowDefinitionReader, rulesReader);
		}
	}
}

/*
 * Makes every service configured with this element share one WorkflowRuntime per application
 * domain. The first behavior created stores its own runtime in an AppDomain data slot keyed by the
 * WorkflowRuntime type's full name. Behaviors created later have their private runtime field
 * replaced with the stored runtime through reflection.
 */
using System;
using System.Reflection;
using System.Management;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Activation;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;

namespace ESB
{
    /// <summary>
    ///
    ///  - creates and reuses the WF runtime, per AppDomain, used by the Services having
    ///  - this extension, rather than create a new one
    /// Note: Could be addeed any inherithed behaviors rather than delegate it to the base class.
    /// </summary>
    public class WorkflowRuntimeElement2 : WorkflowRuntimeElement
    {
        private static readonly object _sync = new object();

        protected override object CreateBehavior()
        {
            WorkflowRuntimeBehavior behavior = base.CreateBehavior() as WorkflowRuntimeBehavior;

            string key = typeof(WorkflowRuntime).FullName;

            WorkflowRuntime workflowRuntime = AppDomain.CurrentDomain.GetData(key) as WorkflowRuntime;

            if (workflowRuntime == null)
            {
                // Re-reading the slot inside the lock stops two threads that both saw it empty
                // from each storing a different runtime.
                lock (_sync)
                {
                    //  Double Lock Check
                    if ((workflowRuntime = AppDomain.CurrentDomain.GetData(key) as WorkflowRuntime) == null)
                    {
                        workflowRuntime = behavior.WorkflowRuntime;
                        AppDomain.CurrentDomain.SetData(key, workflowRuntime);
                    }
                }
            }
            // A runtime that another thread stored first replaces this behavior's own one.
            if (workflowRuntime != behavior.WorkflowRuntime)
            {
                // Relies on WorkflowRuntimeBehavior having a private instance field named
                // workflowRuntime. If no such field exists, GetField returns null and the SetValue
                // call throws.
                FieldInfo fieldInfo = behavior.GetType().GetField("workflowRuntime", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
                fieldInfo.SetValue(behavior, workflowRuntime);
            }

            return behavior;
        }
    }
}

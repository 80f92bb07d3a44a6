/*
 * Stand-in for WF 3.x activities (System.Workflow.ComponentModel): the activity and its
 * execution context.
 */
using System;

namespace System.Workflow.ComponentModel
{
    public class Activity
    {
        public string Name { get; set; }
    }

    public sealed class ActivityExecutionContext : IServiceProvider
    {
        private readonly IServiceProvider _services;

        public ActivityExecutionContext(Activity activity, IServiceProvider services)
        {
            Activity = activity;
            _services = services;
        }

        public Activity Activity { get; private set; }

        public object GetService(Type serviceType)
        {
            return _services == null ? null : _services.GetService(serviceType);
        }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    public enum ValidationOption { None, Optional, Required }
}

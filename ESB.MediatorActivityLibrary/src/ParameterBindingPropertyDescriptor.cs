/*
 * Property descriptor that presents one entry of the activity's Parameters collection, matched by
 * the descriptor's Name, as an editable property of type _type. GetBinding finds the entry, and
 * GetValue and SetValue read and write it either as a literal value or as an ActivityBind.
 */
using System;
using System.ComponentModel;
using System.Workflow.ComponentModel;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// Shows one parameter of an activity's Parameters collection as a property: its value, or its binding
    /// </summary>
    public class ParameterBindingPropertyDescriptor<T> : PropertyDescriptor where T : Activity
    {
        private readonly Type _type;

        public ParameterBindingPropertyDescriptor(string name, Type type, Attribute[] attributes)
            : base(name, attributes)
        {
            _type = type;
        }

        public override Type ComponentType { get { return typeof(T); } }
        public override Type PropertyType { get { return _type; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }

        private WorkflowParameterBinding GetBinding(object component)
        {
            // When several activities are selected, the component arrives as an object array, and
            // only its first element is used.
            var activity = (T)(component is object[] ? ((object[])component)[0] : component);
            var parameters = (WorkflowParameterBindingCollection)activity.GetValue(DependencyProperty.FromName("Parameters", typeof(T)));
            // A parameter that is not yet in the collection gives null, so GetValue returns null
            // and SetValue does nothing.
            return parameters.Contains(Name) ? parameters[Name] : null;
        }

        public override object GetValue(object component)
        {
            WorkflowParameterBinding binding = GetBinding(component);
            if (binding == null)
                return null;
            // A binding takes precedence over the literal, so a bound parameter shows its
            // ActivityBind.
            return binding.GetBinding(WorkflowParameterBinding.ValueProperty) ?? binding.Value;
        }

        public override void SetValue(object component, object value)
        {
            WorkflowParameterBinding binding = GetBinding(component);
            if (binding == null)
                return;
            if (value is ActivityBind)
                binding.SetBinding(WorkflowParameterBinding.ValueProperty, (ActivityBind)value);
            else
            {
                // Removing the binding first ensures that GetValue afterwards returns the literal
                // just stored.
                binding.RemoveProperty(WorkflowParameterBinding.ValueProperty);
                binding.Value = value;
            }
            OnValueChanged(component, EventArgs.Empty);
        }
    }
}

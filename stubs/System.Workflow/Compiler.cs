/*
 * Stand-in for WF 3.x validation (System.Workflow.ComponentModel.Compiler): validators named by
 * [ActivityValidator] run over every activity of a workflow; the base validators check names and
 * that each binding resolves to a member of another activity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Workflow.ComponentModel;

namespace System.Workflow.ComponentModel.Compiler
{
    public enum ValidationOption { None, Optional, Required }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = false)]
    public sealed class ValidationOptionAttribute : Attribute
    {
        public ValidationOptionAttribute(ValidationOption validationOption) { ValidationOption = validationOption; }
        public ValidationOption ValidationOption { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ActivityValidatorAttribute : Attribute
    {
        public ActivityValidatorAttribute(Type validatorType) { ValidatorType = validatorType; }
        public Type ValidatorType { get; private set; }
    }

    public class ValidationError
    {
        public ValidationError(string errorText, int errorNumber) : this(errorText, errorNumber, false) { }
        public ValidationError(string errorText, int errorNumber, bool isWarning) : this(errorText, errorNumber, isWarning, null) { }

        public ValidationError(string errorText, int errorNumber, bool isWarning, string propertyName)
        {
            ErrorText = errorText;
            ErrorNumber = errorNumber;
            IsWarning = isWarning;
            PropertyName = propertyName;
        }

        public string ErrorText { get; private set; }
        public int ErrorNumber { get; private set; }
        public bool IsWarning { get; private set; }
        public string PropertyName { get; set; }

        public static ValidationError GetNotSetValidationError(string propertyName)
        {
            return new ValidationError(string.Format("Property '{0}' is not set.", propertyName), 0x116, false, propertyName);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}: {2}", IsWarning ? "warning" : "error", ErrorNumber, ErrorText);
        }
    }

    public sealed class ValidationErrorCollection : Collection<ValidationError>
    {
        public ValidationErrorCollection() { }
        public ValidationErrorCollection(IEnumerable<ValidationError> errors) { AddRange(errors); }

        public bool HasErrors { get { return this.Any(e => !e.IsWarning); } }

        public void AddRange(IEnumerable<ValidationError> errors)
        {
            foreach (ValidationError error in errors.ToList())
                Add(error);
        }
    }

    public class ValidationManager : IServiceProvider
    {
        private readonly IServiceProvider serviceProvider;

        public ValidationManager(IServiceProvider serviceProvider) { this.serviceProvider = serviceProvider; }

        public object GetService(Type serviceType)
        {
            return serviceProvider == null ? null : serviceProvider.GetService(serviceType);
        }

        public Validator[] GetValidators(Type type)
        {
            ActivityValidatorAttribute attribute = (ActivityValidatorAttribute)Attribute.GetCustomAttribute(type, typeof(ActivityValidatorAttribute), true);
            Type validatorType = attribute != null ? attribute.ValidatorType
                : typeof(CompositeActivity).IsAssignableFrom(type) ? typeof(CompositeActivityValidator) : typeof(ActivityValidator);
            return new Validator[] { (Validator)Activator.CreateInstance(validatorType, true) };
        }

        /// <summary>Runs the validators of every activity of the workflow.</summary>
        internal static ValidationErrorCollection ValidateWorkflow(Activity root, IServiceProvider serviceProvider)
        {
            ValidationManager manager = new ValidationManager(serviceProvider);
            ValidationErrorCollection errors = new ValidationErrorCollection();
            foreach (var group in Activity.Descendants(root).Where(a => a.Name != null).GroupBy(a => a.Name).Where(g => g.Count() > 1))
                errors.Add(new ValidationError(string.Format("Activity name '{0}' is used more than once.", group.Key), 0x602));
            foreach (Activity activity in Activity.Descendants(root))
                foreach (Validator validator in manager.GetValidators(activity.GetType()))
                    errors.AddRange(validator.Validate(manager, activity));
            return errors;
        }
    }

    public class Validator
    {
        public virtual ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            return new ValidationErrorCollection();
        }
    }

    public class DependencyObjectValidator : Validator
    {
        /// <summary>
        /// Only bindings are checked here. No property is tested against its ValidationOption, so a
        /// property marked Required that is left unset raises no error. In WF,
        /// DependencyObjectValidator reports such properties.
        /// </summary>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ValidationErrorCollection errors = base.Validate(manager, obj);
            DependencyObject dependencyObject = obj as DependencyObject;
            if (dependencyObject == null)
                throw new ArgumentException("obj");
            ValidateBinds(dependencyObject, errors);
            return errors;
        }

        private static void ValidateBinds(DependencyObject dependencyObject, ValidationErrorCollection errors)
        {
            foreach (var value in dependencyObject.Values.ToList())
            {
                ActivityBind bind = value.Value as ActivityBind;
                if (bind != null)
                    ValidateBind(dependencyObject, value.Key, bind, errors);
                IEnumerable<WorkflowParameterBinding> parameters = value.Value as WorkflowParameterBindingCollection;
                foreach (WorkflowParameterBinding parameter in parameters ?? new WorkflowParameterBinding[0])
                    ValidateBinds(parameter, errors);
            }
        }

        private static void ValidateBind(DependencyObject owner, DependencyProperty property, ActivityBind bind, ValidationErrorCollection errors)
        {
            try
            {
                Type memberType = bind.GetMemberType(owner.BindingContext);
                if (property.PropertyType != typeof(object) && !property.PropertyType.IsAssignableFrom(memberType) && !memberType.IsAssignableFrom(property.PropertyType))
                    errors.Add(new ValidationError(string.Format("Property '{0}' cannot bind to '{1}' of type '{2}'.", property.Name, bind, memberType), 0x52E, false, property.Name));
            }
            catch (InvalidOperationException e)
            {
                errors.Add(new ValidationError(string.Format("Property '{0}': {1}", property.Name, e.Message), 0x52D, false, property.Name));
            }
        }
    }

    public class ActivityValidator : DependencyObjectValidator
    {
        private static readonly Regex identifier = new Regex(@"^[\p{L}_][\p{L}\p{Nd}_]*$");

        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            Activity activity = obj as Activity;
            if (activity == null)
                throw new ArgumentException("obj");
            ValidationErrorCollection errors = base.Validate(manager, obj);
            if (string.IsNullOrEmpty(activity.Name) || !identifier.IsMatch(activity.Name))
                errors.Add(new ValidationError(string.Format("Activity name '{0}' is not a valid identifier.", activity.Name), 0x119, false, "Name"));
            return errors;
        }
    }

    public class CompositeActivityValidator : ActivityValidator
    {
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            if (!(obj is CompositeActivity))
                throw new ArgumentException("obj");
            return base.Validate(manager, obj);
        }
    }

    [Serializable]
    public class WorkflowValidationFailedException : Exception
    {
        public WorkflowValidationFailedException() : this("Workflow validation failed.", new ValidationErrorCollection()) { }

        public WorkflowValidationFailedException(string message, ValidationErrorCollection errors)
            : base(message + Environment.NewLine + string.Join(Environment.NewLine, errors.Select(e => e.ToString())))
        {
            Errors = errors;
        }

        public ValidationErrorCollection Errors { get; private set; }
    }
}

using System;
using System.Workflow.ComponentModel.Compiler;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// CopyMessage Validator
    /// </summary>
    public class CopyMessageValidator : ActivityValidator
    {
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");
            if (obj == null)
                throw new ArgumentNullException("obj");

            // first validation in last pass
            ValidationErrorCollection errors = base.Validate(manager, obj);
            if (errors.HasErrors)
                return errors;

            CopyMessage activity = obj as CopyMessage;
            errors.Clear();
            if (activity == null)
                throw new NullReferenceException("activity");
            if (activity.Parent == null) // validate only if the Parent is not null !
                return errors;

            // look through all objects in the workflow to determine if one of them references this activity
            var allActivities = WfHelpers.GetAllEnabledWorkflowActivities(activity);

            if (activity.MessageInput == null)
            {
                // if the message input is not set, it can also be sourced from a binding
                if (!activity.IsBindingSet(CopyMessage.MessageInputProperty))
                {
                    errors.Add(ValidationError.GetNotSetValidationError("MessageInput"));
                }
            }
            return errors;

        }
    }
}

/*
 * Design-time validator for XPathInspector. After the base checks pass, it requires MessageInput
 * and, when matching is active, an XPath, accepting an activity binding in place of either value.
 */
using System;
using System.Workflow.ComponentModel.Compiler;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// XPathInspector Validator
    /// </summary>
    public class XPathInspectorValidator : ActivityValidator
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

            XPathInspector activity = obj as XPathInspector;
            // Base validation found no errors at this point, so clearing removes only its
            // remaining non-error entries, such as warnings, before this validator adds its own.
            errors.Clear();
            if (activity == null)
                throw new NullReferenceException("activity");
            if (activity.Parent == null) // validate only if the Parent is not null !
                return errors;

            if (activity.MessageInput == null)
            {
                if (!activity.IsBindingSet(XPathInspector.MessageInputProperty))
                {
                    errors.Add(ValidationError.GetNotSetValidationError("MessageInput"));
                }
            }
            // check XPath only if the matching is active
            if (activity.MatchElement != MatchElementType.None && string.IsNullOrEmpty(activity.XPath))
            {
                if (!activity.IsBindingSet(XPathInspector.XPathProperty))
                {
                    errors.Add(ValidationError.GetNotSetValidationError("XPath"));
                }
            }
            return errors;
        }
    }
}

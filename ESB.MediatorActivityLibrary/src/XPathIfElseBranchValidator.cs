/*
 * Validator for XPathIfElseBranch. Once the base checks pass, a branch that has a parent and any
 * MatchElement other than None must have an XPath, given either as a value or through a binding.
 */
using System;
using System.Workflow.ComponentModel.Compiler;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// XPathIfElseBranch Validator
    /// </summary>
    class XPathIfElseBranchValidator : ActivityValidator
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

            XPathIfElseBranch activity = obj as XPathIfElseBranch;
            // Warnings from the base pass are discarded, so the collection returned from here
            // holds only this validator's errors.
            errors.Clear();
            if (activity == null)
                throw new NullReferenceException("activity");
            if (activity.Parent == null) // validate only if the Parent is not null !
                return errors;

            // check XPath only if the segement is active
            if (activity.MatchElement != MatchElementType.None && string.IsNullOrEmpty(activity.XPath))
            {
                // A bound XPath is accepted even though its value is empty at design time.
                if (!activity.IsBindingSet(XPathIfElseBranch.XPathProperty))
                {
                    errors.Add(ValidationError.GetNotSetValidationError("XPath"));
                }
            }
            return errors;
        }
    }
}

/*
 * Checks an XPathIfElse at design and compile time. It first runs the standard composite
 * validation. It then adds its own errors: the activity needs at least one enabled child, needs a
 * Message that is set or bound, and may only hold XPathIfElseBranch children. The first two checks
 * apply only when the activity has a parent. Every error is collected into the collection returned
 * by the base validator.
 */
namespace MediatorActivityLibrary
{
    using System;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;

    /// <summary>
    /// Provides custom validation for the <see cref="XPathIfElse" /> composite activity.
    /// </summary>
    internal sealed class XPathIfElseValidator : CompositeActivityValidator
    {
        /// <summary>
        /// Validates an activity.
        /// </summary>
        /// <param name="manager"><see cref="ValidationManager" /> instance.</param>
        /// <param name="obj">Object to be the validate.</param>
        /// <returns>Collection of <see cref="ValidationError" />.</returns>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            // Errors from the base composite validation are kept, and the checks below add to the
            // same collection.
            ValidationErrorCollection errors = base.Validate(manager, obj);

            XPathIfElse xpathIfElse = obj as XPathIfElse;
            if (xpathIfElse == null)
            {
                // Passing any other activity type is treated as a misuse, so the method throws
                // rather than returning an error.
                throw new ArgumentException("UnexpectedArgumentType");
            }

            // A root-level instance with no parent skips both this child-count check and the
            // message check, and gets error 1292 only when nested.
            if (xpathIfElse.Parent != null && xpathIfElse.EnabledActivities.Count < 1)
            {
                errors.Add(new ValidationError("ConditionalLessThanOneChildren", 1292));
            }

            if (xpathIfElse.Parent != null)
            {
                if (xpathIfElse.Message == null)
                {
                    // A null Message is accepted if a binding supplies it at run time. Only a
                    // value that is both null and unbound is reported.
                    if (!xpathIfElse.IsBindingSet(XPathIfElse.MessageProperty)) errors.Add(ValidationError.GetNotSetValidationError("Message"));
                }
            }

            // The loop returns after the first child that is not a branch, so a single error 1293
            // is reported however many such children exist.
            foreach (Activity enabledActivity in xpathIfElse.EnabledActivities)
            {
                if (!(enabledActivity is XPathIfElseBranch))
                {
                    errors.Add(new ValidationError("ConditionalDeclNotAllConditionalBranchDecl", 1293));
                    return errors;
                }
            }
            return errors;
        }
    }
}

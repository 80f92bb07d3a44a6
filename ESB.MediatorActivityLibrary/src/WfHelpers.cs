/*
 * Static helpers for walking a workflow's activity tree and for comparing one message header field
 * against a string. GetAllEnabledWorkflowActivities climbs to the root with GetRootActivity and
 * then collects leaf activities through GetAllEnabledActivities, and FindBinding searches the same
 * enabled subtree for a bound property.
 */
using System;
using System.ServiceModel.Channels;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using ESB;
using System.Collections.Generic;
using System.Workflow.Activities;
using System.Workflow.ComponentModel.Design;
using System.Windows.Forms;
using System.Xml.Xsl;
using MediatorActivityLibrary.Forms;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;

namespace MediatorActivityLibrary
{
    public sealed class WfHelpers
    {
        /// <summary>
        /// The private constructor stops instances being created; the class only groups static
        /// methods.
        /// </summary>
        private WfHelpers()
        {
        }

        /// <summary>
        /// Returns the root followed by every enabled leaf activity below it in tree order. Nested
        /// composites are walked but not added themselves; a root that is not composite yields a
        /// one-item list.
        /// </summary>
        public static List<Activity> GetAllEnabledWorkflowActivities(Activity activity)
        {
            List<Activity> list = new List<Activity>();
            Activity root = GetRootActivity(activity);
            list.Add(root);
            GetAllEnabledActivities(root as CompositeActivity, list);
            return list;
        }

        public static void GetAllEnabledActivities(CompositeActivity activity, List<Activity> list)
        {
            if (activity != null && list != null)
            {
                foreach (Activity act in activity.EnabledActivities)
                {
                    // SequenceActivity is itself a CompositeActivity, so both branches recurse the
                    // same way.
                    if (act is SequenceActivity)
                        GetAllEnabledActivities(act as SequenceActivity, list);
                    else if (act is CompositeActivity)
                        GetAllEnabledActivities(act as CompositeActivity, list);
                    else
                    {
                        list.Add(act);
                    }
                }
            }
        }

        public static Activity GetRootActivity(Activity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }
            while (activity.Parent != null)
            {
                activity = activity.Parent;
            }
            return activity;
        }

        /// <summary>
        /// Depth-first search over enabled children that returns true at the first one, composite
        /// or leaf, with a binding on the property. The activity passed in is not checked itself,
        /// and null arguments give false.
        /// </summary>
        public static bool FindBinding(CompositeActivity activity, DependencyProperty property)
        {
            if (activity != null && property != null)
            {
                foreach (Activity act in activity.EnabledActivities)
                {
                    if (act.IsBindingSet(property))
                        return true;
                    if (act is SequenceActivity)
                    {
                        if (FindBinding(act as SequenceActivity, property))
                            return true;
                    }
                    else if (act is CompositeActivity)
                    {
                        if (FindBinding(act as CompositeActivity, property))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the Action, the envelope version's string form, or the From address identity's
        /// claim type, depending on matchType. Any other match type, null headers or a missing
        /// Action or identity give false.
        /// </summary>
        public static bool CompareValueInHeaders(MessageHeaders headers, string value, MatchElementType matchType)
        {
            bool result = false;
            if (headers != null)
            {
                if (matchType == MatchElementType.Action && headers.Action != null)
                {
                    result = headers.Action == value;
                }
                else if (matchType == MatchElementType.EnvelopeVersion)
                {
                    result = headers.MessageVersion.Envelope.ToString() == value;
                }
                else if (matchType == MatchElementType.IdentityClaimType && headers.From != null && headers.From.Identity != null && headers.From.Identity.IdentityClaim != null)
                {
                    result = headers.From.Identity.IdentityClaim.ClaimType == value;
                }
            }
            return result;
        }
    }
}

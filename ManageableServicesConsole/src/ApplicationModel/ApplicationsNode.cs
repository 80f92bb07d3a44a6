/*
 * Builds the two upper levels of the applications tree. ApplicationsNode lists one child per
 * distinct application name in the repository, sorted by name. Each ApplicationNode lists that
 * name's versions as ApplicationVersionNode children sorted by version. Both load on expand and on
 * Refresh, clear their children before querying, and show a failed query in a message box instead
 * of throwing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.Views;

namespace ManageableServicesConsole.ApplicationModel
{
    /// <summary>
    /// The applications of the repository, one ApplicationNode per application name.
    /// </summary>
    public class ApplicationsNode : ScopeNode
    {
        public ApplicationsNode()
        {
            DisplayName = "Applications";
            FormViewDescription fvd = new FormViewDescription();
            fvd.DisplayName = "Add New Application";
            fvd.ViewType = typeof(ApplicationFormView);
            fvd.ControlType = typeof(ApplicationControl);
            ViewDescriptions.Add(fvd);
            ViewDescriptions.DefaultIndex = 0;
            EnabledStandardVerbs = StandardVerbs.Refresh;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            status.ReportProgress(0, 5, "Loading Applications ...");
            Load();
            status.Complete("Loading Applications complete.", true);
        }

        /// <summary>
        /// ApplicationVersionNode.OnDelete also calls this when a name's last version is deleted,
        /// so the name drops out of the list.
        /// </summary>
        public void Refresh()
        {
            Load();
            // Tag's public Refresh is found by reflection and called after the reload; overloaded
            // Refresh methods make GetMethod throw.
            MethodInfo method = Tag == null ? null : Tag.GetType().GetMethod("Refresh");
            if (method != null) method.Invoke(Tag, null);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        internal void Load()
        {
            // Children are cleared first, so a failing query leaves only the names added before
            // the failure.
            Children.Clear();
            try
            {
                // Grouping by applicationName collapses versions, e.g. rows A 1.0, A 2.0 and B 1.0
                // give the children A and B.
                var applications = from a in ((LocalRepositorySnapIn)SnapIn).Repository.Applications
                                   group a by a.applicationName into g
                                   orderby g.Key
                                   select g.Key;

                foreach (string name in applications)
                    Children.Add(new ApplicationNode() { DisplayName = name });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Load resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// One application: its versions, one ApplicationVersionNode each.
    /// </summary>
    public class ApplicationNode : ScopeNode
    {
        public ApplicationNode()
        {
            FormViewDescription fvd = new FormViewDescription();
            fvd.DisplayName = "Add New Version";
            fvd.ViewType = typeof(ApplicationFormView);
            fvd.ControlType = typeof(ApplicationControl);
            ViewDescriptions.Add(fvd);
            ViewDescriptions.DefaultIndex = 0;
            EnabledStandardVerbs = StandardVerbs.Refresh;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            status.ReportProgress(0, 5, "Loading Application versions ...");
            Load();
            status.Complete("Loading Application versions complete.", true);
        }

        public void Refresh()
        {
            Load();
            MethodInfo method = Tag == null ? null : Tag.GetType().GetMethod("Refresh");
            if (method != null) method.Invoke(Tag, null);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        internal void Load()
        {
            Children.Clear();
            try
            {
                var versions = from a in ((LocalRepositorySnapIn)SnapIn).Repository.Applications
                               where a.applicationName == DisplayName
                               orderby a.version
                               select a;

                foreach (Application application in versions)
                    Children.Add(new ApplicationVersionNode(application.id.ToString()) { DisplayName = application.version });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.InnerException == null ? ex.Message : ex.InnerException.Message, "Load resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}

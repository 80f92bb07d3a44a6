/*
 * Builds the scope node that lists domains: the constructor registers a domain list view and an
 * add-domain form view, and both expansion and refresh rebuild the child nodes through Load.
 * Refresh also notifies event subscribers and the node's Tag. Load reads the repository from the
 * owning LocalRepositorySnapIn, so the node must belong to that snap-in before it expands.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.Views;

namespace ManageableServicesConsole.ApplicationModel
{
    public class DomainsNode:ScopeNode
    {
        public event EventHandler RaiseEventOnRefresh;

        public DomainsNode()
        {
            DisplayName = "Domains";
            MmcListViewDescription lvd = new MmcListViewDescription();
            lvd.DisplayName = "List Of Domains";
            lvd.ViewType = typeof(ManageableServicesConsole.Views.DomainsListView);
            lvd.Options =  MmcListViewOptions.ExcludeScopeNodes | MmcListViewOptions.SingleSelect;
            FormViewDescription fvd = new FormViewDescription();
            fvd.DisplayName = "Add New Domain";
            fvd.ViewType = typeof(ManageableServicesConsole.Views.DomainFormView);
            fvd.ControlType = typeof(ManageableServicesConsole.Views.DomainControl);
            ViewDescriptions.Add(lvd);
            ViewDescriptions.Add(fvd);
            ViewDescriptions.DefaultIndex = 0;
            // Refresh is the only standard verb enabled, and MMC routes it to OnRefresh.
            EnabledStandardVerbs = StandardVerbs.Refresh;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            status.ReportProgress(0, 5, "Loading Domains ...");
            Load();
            // When no domains load, the form view at index 1 opens first, so an empty repository
            // shows the add-domain form instead of an empty list.
            if (Children.Count == 0) ViewDescriptions.DefaultIndex = 1;
            status.Complete("Loading Domains complete.", true);

        }

        public void Refresh()
        {
            Load();
            if (RaiseEventOnRefresh != null) RaiseEventOnRefresh(this, new EventArgs());
            // The Tag is called by reflection on a public method named Refresh, with no arguments;
            // a null Tag, or one without such a method, is skipped.
            MethodInfo method = Tag == null ? null : Tag.GetType().GetMethod("Refresh");
            if (method != null) method.Invoke(Tag, null);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            Refresh();
        }

        internal void Load()
        {
            // Children are cleared before the try, so a failed read leaves the node empty rather
            // than stale.
            Children.Clear();
            try
            {
                // Grouping by name merges duplicate domain names into one child, sorted by name:
                // names B, A, B give children A then B.
                var domains = from d in ((LocalRepositorySnapIn)SnapIn).Repository.AppDomains
                              group d by d.name into g
                              orderby g.Key
                              select new
                              {
                                  g.Key
                              };

                foreach (var d in domains)
                {
                    DomainNode childNode = new DomainNode();
                    childNode.DisplayName = d.Key;
                    Children.Add(childNode);
                }
            }
            catch (Exception ioex)
            {
                // Errors are shown to the user rather than rethrown, using the inner exception's
                // message when there is one.
                MessageBox.Show((ioex.InnerException == null) ? ioex.Message : ioex.InnerException.Message, "Load resource", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }
}

/*
 * Root of the application model tree: a scope node named "ApplicationModel" whose applications,
 * domains and services children are created once, in that order, by its constructor.
 */
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using ManageableServicesConsole.Views;
using ManageableServicesConsole.UserControls;
using ManageableServicesConsole.ApplicationModel;

namespace ManageableServicesConsole
{
    public class ApplicationModelNode : ScopeNode
    {
        public ApplicationModelNode()
        {
            DisplayName = "ApplicationModel";
            Children.Add(new ApplicationsNode());
            Children.Add(new DomainsNode());
            Children.Add(new ServicesNode());
        }
    }
}

/*
 * An MMC form view that hosts a DomainControl. On initialization it sets the description bar text,
 * focuses the control and subscribes to its finish event, then calls Load. When the control
 * finishes, the view reselects its scope node, resets the default view index to 0 and refreshes
 * the node.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Diagnostics.CodeAnalysis;

namespace ManageableServicesConsole.Views
{
    public class DomainFormView : FormView
    {
        public event EventHandler RaiseEventOnFinish;

        private DomainControl selectionControl = null;

        public DomainFormView()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            DescriptionBarText = SnapInHelper.GetDescriptionBarText(ScopeNode);

            selectionControl = (DomainControl)Control;
            selectionControl.Focus();

            // Refresh is looked up by reflection on the scope node's runtime type, and only public
            // methods are found; if the type has no such method, the refresh is skipped.
            selectionControl.RaiseEventOnFinish += delegate(object e, EventArgs a) { SelectScopeNode(ScopeNode); ScopeNode.ViewDescriptions.DefaultIndex = 0; var mi = ScopeNode.GetType().GetMethod("Refresh"); if (mi != null) mi.Invoke(ScopeNode, null); };

            // Other initialization
            Load();
        }

        public void Load()
        {
        }

        public void Save()
        {
        }

        public void Reload()
        {
            Load();
        }
    }
}

/*
 * Hosts the application package user control in an MMC form view. On initialization it sets the
 * description bar text, focuses the control and subscribes to the control's finish event. When
 * that event fires, the handler reselects the scope node, sets its default view to the first view
 * description, and calls a public Refresh method on the node through reflection if the node's type
 * has one. Load, Save and Reload have empty bodies.
 */
using Microsoft.ManagementConsole;
using System;
using System.Reflection;
using System.Windows.Forms;
using ManageableServicesConsole.UserControls;

namespace ManageableServicesConsole.Views
{
    public class ApplicationPackageFormView : FormView
    {
        public event EventHandler RaiseEventOnFinish;

        // The selection control
        ManageableServicesConsole.UserControls.ApplicationPackageUserControl selectionControl = null;

        #region Ctor's

        /// <summary>
        /// Default constructor
        /// </summary>
        public ApplicationPackageFormView()
            : base()
        {
        }
        #endregion

        #region Protected override methods
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);

            base.DescriptionBarText = SnapInHelper.GetDescriptionBarText(base.ScopeNode);

            selectionControl = (ManageableServicesConsole.UserControls.ApplicationPackageUserControl)Control;
            // Set the focus
            selectionControl.Focus();
            selectionControl.RaiseEventOnFinish += delegate(object e, EventArgs g)
            {
                // Select the resource
                SelectScopeNode(ScopeNode);
                // Carry the default view
                ScopeNode.ViewDescriptions.DefaultIndex = 0;
                // The lookup is by name at run time, so node types without a public Refresh are
                // skipped, and passing null arguments suits only a parameterless Refresh.
                var method = ScopeNode.GetType().GetMethod("Refresh");
                if (method != null)
                    method.Invoke(ScopeNode, null);
            };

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


        #endregion

    }//end class ApplicationPackageFormView
} //end namespace ManageableServicesConsole.Views

/*
 * Hosts the application list control in an MMC form view. On initialization it sets the
 * description bar text from the scope node, takes the hosted control, gives it focus, and routes
 * the control's refresh event back into the control's own application list reload.
 */
using Microsoft.ManagementConsole;
using System;
using System.Windows.Forms;

namespace ManageableServicesConsole.Views
{
    public class ApplicationFormView : FormView
    {
        // The selection control
        private ApplicationControl selectionControl = null;

        #region Ctor's

        /// <summary>
        /// Default constructor
        /// </summary>
        public ApplicationFormView()
            : base()
        {
        }
        #endregion

        #region Protected override methods
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);

            base.DescriptionBarText = SnapInHelper.GetDescriptionBarText(base.ScopeNode);

            selectionControl = (ApplicationControl)Control;
            // Set the focus
            selectionControl.Focus();
            // The handler is added on every OnInitialize call, and each refresh the control raises
            // reloads its application list.
            selectionControl.RaiseEventOnRefresh += delegate(object e, EventArgs g) { selectionControl.RefreshAppList(); };
        }

        #endregion
    }//end class ApplicationFormView
} //end namespace ManageableServicesConsole.Views

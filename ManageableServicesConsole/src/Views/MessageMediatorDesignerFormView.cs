/*
 * An MMC form view paired with MessageMediatorDesignerControl. OnInitialize keeps a typed
 * reference to that control and calls Refresh, whose body is empty. The view itself loads or saves
 * nothing.
 */
using System;
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using Microsoft.XmlNotepad;

namespace ManageableServicesConsole.Views
{
    public class MessageMediatorDesignerFormView : FormView
    {
        private MessageMediatorDesignerControl selectionControl = null;

        public MessageMediatorDesignerFormView()
        {
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);

            // Get the selection control
            this.selectionControl = (MessageMediatorDesignerControl)this.Control;
            this.Refresh();
        }

        protected void Refresh()
        {
        }

        protected override void OnSelectionAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            string tag = (string)action.Tag;
            if (tag != null && tag == "ShowSelection")
            {
            }
        }
    }
}

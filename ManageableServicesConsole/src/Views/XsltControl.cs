/*
 * Wraps the XML notepad panel as an MMC form view control that docks to fill its view on
 * initialization.
 */
using System.Windows.Forms;
using MediatorActivityLibrary.UserControls;
using Microsoft.ManagementConsole;

namespace ManageableServicesConsole.Views
{
    public class XsltControl : XmlNotepadPanelControl, IFormViewControl
    {

        #region IFormViewControl Members

        public void Initialize(FormView view)
        {
            this.Dock = DockStyle.Fill;
        }

        #endregion
    }
}

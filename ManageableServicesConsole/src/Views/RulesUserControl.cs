/*
 * Serves the XML notepad panel as a console form view control that fills its view.
 */
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace ManageableServicesConsole.Views
{
    public class RulesUserControl : MediatorActivityLibrary.UserControls.XmlNotepadPanelControl, IFormViewControl
    {
        public void Initialize(FormView view)
        {
            // Fill docking keeps the panel matching the view's size as the console window is
            // resized.
            Dock = DockStyle.Fill;
        }
    }
}

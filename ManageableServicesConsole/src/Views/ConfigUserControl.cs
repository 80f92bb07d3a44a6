/*
 * Supplies the XML Notepad host panel as an MMC form-view control. Its IFormViewControl.Initialize
 * only docks it to fill the view. ConfigFormView reaches the editor through the inherited
 * XmlNotepadForm property.
 */
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using System.Workflow.Runtime.Hosting;
using System.Security.Policy;
using MediatorActivityLibrary;
using System.Workflow.ComponentModel.Design;
using WorkflowDesignerControl;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using System.Workflow.ComponentModel.Serialization;
using MediatorActivityLibrary.UserControls;

namespace ManageableServicesConsole.Views
{
    /// <summary>
    /// The Notepad form is already created by the base constructor before Initialize is called.
    /// </summary>
    public class ConfigUserControl : XmlNotepadPanelControl, IFormViewControl
    {
        #region IFormViewControl Members

        public void Initialize(FormView view)
        {
            this.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        #endregion
    }
}

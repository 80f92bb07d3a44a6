/*
 * Loads a form type from an external executable at a fixed path by reflection. It shows an
 * instance of that form as a borderless child filling the inherited designer panel. Any failure is
 * traced, and the panel is left empty.
 */
using System;
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Workflow.ComponentModel.Design;
using System.ComponentModel.Design;
using WorkflowDesignerControl;
using ManageableServicesConsole.UserControls;

namespace ManageableServicesConsole.Views
{
    public class MessageMediatorDesignerControl : PanelDesignerUserControl, IFormViewControl
    {
        #region IFormViewControl Members

        public void Initialize(FormView view)
        {
            string templatepath = @"C:\Projects\ESB\Test\Tester\LocalRepositoryStorage\Application_Test\TPS\Imaging\Imaging.xslt";
            Form form = null;
            try
            {
                string programpath = @"C:\Projects\ESB\XsltMapper\XsltMapper\bin\Debug\XsltMapper.exe";
                // LoadFrom throws if the file is absent. The exception is caught below and only
                // traced.
                Assembly program = Assembly.LoadFrom(programpath);
                // GetType returns null when the type name is absent. CreateInstance then throws
                // and ends up in the same trace.
                Type mappingform = program.GetType("XsltMapper.MappingForm");
                // CreateInstance needs a public parameterless constructor on that type.
                form = (Form)Activator.CreateInstance(mappingform);
                if (form != null)
                {
                    form.FormBorderStyle = FormBorderStyle.None;
                    form.MaximizeBox = false;
                    form.MinimizeBox = false;
                    form.ControlBox = false;
                    form.IsMdiContainer = false;
                    // Must be false before the form can be added to the panel's Controls.
                    form.TopLevel = false;
                    form.Location = this.panelDesigner.Location;
                    form.Dock = DockStyle.Fill;
                    form.BringToFront();
                    form.Show();
                    this.panelDesigner.Controls.Add(form);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        #endregion
    }
}

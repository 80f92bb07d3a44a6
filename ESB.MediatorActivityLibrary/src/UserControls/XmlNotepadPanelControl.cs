/*
 * Embeds an XmlNotepadForm as a borderless child window that fills this panel, and exposes that
 * form through the XmlNotepadForm property. The form is created and shown once, in the
 * constructor.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.XmlNotepad;

namespace MediatorActivityLibrary.UserControls
{
    public class XmlNotepadPanelControl : Panel
    {
        private XmlNotepadForm _form = null;

        public XmlNotepadPanelControl()
        {
            try
            {
                XmlNotepadForm form = new XmlNotepadForm();
                if (form != null)
                {
                    form.FormClosed += new FormClosedEventHandler(form_FormClosed);
                    form.FormBorderStyle = FormBorderStyle.None;
                    form.MaximizeBox = false;
                    form.MinimizeBox = false;
                    form.ControlBox = false;
                    form.IsMdiContainer = false;
                    // A Form can only be added to another control's Controls collection once
                    // TopLevel is false, so this must be set before the Add call below.
                    form.TopLevel = false;
                    form.Location = this.Location;
                    form.Dock = DockStyle.Fill;
                    form.BringToFront();
                    form.Show();
                    this.Controls.Add(form);
                    _form = form;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the form is only traced. _form then stays null, so
                // the XmlNotepadForm property returns null.
                Trace.WriteLine(ex);
            }
        }

        private void form_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        public Microsoft.XmlNotepad.XmlNotepadForm XmlNotepadForm
        {
            get { return _form; }
        }
    }
}

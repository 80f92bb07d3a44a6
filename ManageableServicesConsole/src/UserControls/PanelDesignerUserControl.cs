/*
 * A user control that docks to fill its parent and holds one sky-blue panel, also docked to fill.
 * Derived controls place their hosted content inside that panel.
 */
using System.Windows.Forms;

namespace ManageableServicesConsole.UserControls
{
    public class PanelDesignerUserControl : UserControl
    {
        /// <summary>
        /// Protected so that derived controls can add their hosted content to this panel's Controls
        /// collection.
        /// </summary>
        protected System.Windows.Forms.Panel panelDesigner;

        public PanelDesignerUserControl()
        {
            this.panelDesigner = new System.Windows.Forms.Panel();
            // 
            // panelDesigner
            // 
            this.panelDesigner.Name = "panelDesigner";
            this.panelDesigner.SuspendLayout();
            this.panelDesigner.Dock = DockStyle.Fill;
            this.panelDesigner.Location = new System.Drawing.Point(0, 0);
            // This initial size matters little, because Dock.Fill resizes the panel to the control
            // on layout.
            this.panelDesigner.Size = this.DefaultMaximumSize; 
            this.panelDesigner.TabIndex = 1;
            this.panelDesigner.TabStop = true;
            panelDesigner.BackColor = System.Drawing.Color.SkyBlue;

            this.Controls.Add(this.panelDesigner);
            this.panelDesigner.ResumeLayout(false);
            this.Dock = DockStyle.Fill;
        }
    }
}

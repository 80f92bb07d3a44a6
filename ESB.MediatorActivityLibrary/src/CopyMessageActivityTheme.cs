using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel.Design;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// The theme used by the CopyMessageActivityDesigner
    /// </summary>
    public sealed class CopyMessageActivityTheme : ActivityDesignerTheme
    {
        public CopyMessageActivityTheme(WorkflowTheme theme) : base(theme)
        {
            // font: Blue
            ForeColor = Color.Blue;
            // border: color=Blue, solid
            BorderColor = Color.FromArgb(83, 83, 255);
            BorderStyle = DashStyle.Solid;
            // background: lightblue, blue
            BackColorStart = Color.FromArgb(217, 217, 255);
            BackColorEnd = Color.FromArgb(81, 168, 255);
            BackgroundStyle = LinearGradientMode.Vertical;
        }
    }
}

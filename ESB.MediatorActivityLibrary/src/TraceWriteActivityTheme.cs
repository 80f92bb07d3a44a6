/*
 * Sets the colours and drawing style of a workflow designer theme, and sets them once, in the
 * constructor, when the designer framework builds the theme from the inherited workflow theme. The
 * box gets a solid border and a vertical gradient fill with black text.
 */
namespace MediatorActivityLibrary
{
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;

    /// <summary>
    /// Theme for the <see cref="TraceWriteActivityDesigner" />.
    /// </summary>
    public sealed class TraceWriteActivityTheme : ActivityDesignerTheme
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TraceWriteActivityTheme" /> class.
        /// </summary>
        /// <param name="theme">Inherited <see cref="WorkflowTheme" />.</param>
        public TraceWriteActivityTheme(WorkflowTheme theme)
            : base(theme)
        {
            this.ForeColor = Color.Black;
            // Both colour overloads used here take three opaque RGB components. The fill runs from
            // BackColorStart at the top to BackColorEnd at the bottom because BackgroundStyle is
            // vertical.
            this.BorderColor = Color.FromArgb(255, 128, 0);
            this.BorderStyle = DashStyle.Solid;
            this.BackColorStart = Color.FromArgb(255, 255, 98);
            this.BackColorEnd = Color.FromArgb(230, 230, 0);
            this.BackgroundStyle = LinearGradientMode.Vertical;
        }
    }
}

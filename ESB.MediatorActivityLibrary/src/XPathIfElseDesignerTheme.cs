/*
 * Configures how the designer draws the XPathIfElse container. It has no drop shadow and a dashed
 * light-grey border, and its connectors have no start or end caps. Its text is dark green and its
 * background is a near-white gradient. The values are fixed in the constructor, which the workflow
 * designer calls with the inherited theme.
 */
namespace MediatorActivityLibrary
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Design;

    /// <summary>
    /// Theme for the <see cref="XPathIfElseDesigner" />.
    /// </summary>
    internal sealed class XPathIfElseDesignerTheme : CompositeDesignerTheme
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XPathIfElseDesignerTheme" /> class.
        /// </summary>
        /// <param name="theme">Inherited <see cref="WorkflowTheme" />.</param>
        public XPathIfElseDesignerTheme(WorkflowTheme theme)
            : base(theme)
        {
            this.ShowDropShadow = false;
            this.ConnectorStartCap = LineAnchor.None;
            this.ConnectorEndCap = LineAnchor.None;
            // The four-argument overload takes alpha first, so 0xFF makes the text and border
            // fully opaque.
            this.ForeColor = Color.FromArgb(0xFF, 0, 100, 0);
            this.BorderColor = Color.FromArgb(0xFF, 224, 224, 224);
            this.BorderStyle = DashStyle.Dash;
            // These are three-argument calls, so 0xDF is the red component here, not alpha, and
            // both fill colours are opaque.
            this.BackColorStart = Color.FromArgb(0xDF, 255, 254);
            this.BackColorEnd = Color.FromArgb(0xDF, 255, 255);
        }
    }
}

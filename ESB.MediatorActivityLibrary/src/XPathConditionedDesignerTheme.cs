/*
 * Designer theme for XPath-conditioned composite activities: no drop shadow, connectors ending in
 * an arrow, dark green text and a dashed light gray border.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel.Design;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// XPathConditionedDesignerTheme
    /// </summary>
    internal sealed class XPathConditionedDesignerTheme : CompositeDesignerTheme
    {
        /// <summary>
        /// XPathConditionedDesignerTheme
        /// </summary>
        /// <param name="theme"></param>
        public XPathConditionedDesignerTheme(WorkflowTheme theme) : base(theme)
        {
            ShowDropShadow = false;
            ConnectorStartCap = LineAnchor.None;
            ConnectorEndCap = LineAnchor.ArrowAnchor;
            this.ForeColor = Color.FromArgb(0xFF, 0, 0x64, 0);
            this.BorderColor = Color.FromArgb(0xFF, 0xE0, 0xE0, 0xE0);
            this.BorderStyle = DashStyle.Dash;
            // Both gradient colors have alpha 0, so the activity background is fully transparent.
            this.BackColorStart = Color.FromArgb(0, 0, 0, 0);
            this.BackColorEnd = Color.FromArgb(0, 0, 0, 0);
        }
    }
}

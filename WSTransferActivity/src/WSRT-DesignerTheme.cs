/*
 * Gives a sequence-style workflow designer its own look: the attribute ties the designer to the
 * theme, whose constructor overrides the base composite theme's shadow, connector, border and
 * gradient settings.
 */
using System.Workflow.ComponentModel;
using System.Workflow.Activities;
using System.Workflow.ComponentModel.Design;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WSTransferActivity
{
	[ActivityDesignerThemeAttribute(typeof(WSRTActivityTheme))]
	public sealed class WSRTActivityDesigner : SequenceDesigner
		{
		}
	public sealed class WSRTActivityTheme : CompositeDesignerTheme
		{
		public WSRTActivityTheme(WorkflowTheme theme) :
			base(theme)
			{
			ShowDropShadow = false;
			ConnectorStartCap = LineAnchor.None;
			ConnectorEndCap = LineAnchor.ArrowAnchor;
			// The four-argument form takes alpha first, so 255 is fully opaque; the three-argument
			// calls below are also opaque.
			ForeColor = Color.FromArgb(255, 128, 0, 0);
			BorderColor = Color.FromArgb(255, 197, 138);
			BorderStyle = DashStyle.Solid;
			BackColorStart = Color.FromArgb(255, 242, 242);
			BackColorEnd = Color.FromArgb(255, 225, 225);
			BackgroundStyle = LinearGradientMode.Vertical;
			}
		}
}

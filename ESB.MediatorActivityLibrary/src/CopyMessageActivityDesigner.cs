/*
 * Binds the CopyMessage designer to CopyMessageActivityTheme, so the activity is drawn in that
 * theme's blue colors.
 */
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace MediatorActivityLibrary
{
    [ActivityDesignerTheme(typeof(CopyMessageActivityTheme))]
    public sealed class CopyMessageActivityDesigner : ActivityDesigner
    {
    }
}

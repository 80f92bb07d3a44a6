using System.Workflow.ComponentModel.Design;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// XPathIfElseDesigner: the branches side by side
    /// </summary>
    [ActivityDesignerTheme(typeof(XPathIfElseDesignerTheme))]
    internal sealed class XPathIfElseDesigner : ParallelActivityDesigner
    {
    }
}

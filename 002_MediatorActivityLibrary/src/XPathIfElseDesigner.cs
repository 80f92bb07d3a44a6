using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace MediatorActivityLibrary
{
    /// <summary>
    /// XPathIfElseDesigner: the branches side by side; a new branch is an XPathIfElseBranch
    /// </summary>
    [ActivityDesignerTheme(typeof(XPathIfElseDesignerTheme))]
    internal sealed class XPathIfElseDesigner : ParallelActivityDesigner
    {
        protected override CompositeActivity OnCreateNewBranch()
        {
            return new XPathIfElseBranch();
        }
    }
}

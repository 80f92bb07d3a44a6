using Microsoft.ManagementConsole;
using System.Windows.Forms;
using ManageableServicesConsole.UserControls;

namespace ManageableServicesConsole.Views
{
    //Use partial class in order to extend UI behavior for SnapIn in the single mode (same node can be accesable either in the scope pane or preview pane)
    public partial class ApplicationControl : ApplicationUserControl
    {
        public ApplicationControl()
            : base()
        {
        }
    }
}

/*
 * Exposes the application package user control in the Views namespace, adding only a parameterless
 * constructor.
 */
using System.Windows.Forms;
using ManageableServicesConsole.UserControls;

namespace ManageableServicesConsole.Views
{
    public class ApplicationPackageControl : ApplicationPackageUserControl
    {
        public ApplicationPackageControl()
            : base()
        {
        }
    }
}

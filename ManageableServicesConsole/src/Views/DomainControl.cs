/*
 * A concrete subclass of DomainUserControl that adds no members of its own.
 */
using System.Windows.Forms;
using ManageableServicesConsole.UserControls;

namespace ManageableServicesConsole.Views
{
    public class DomainControl : DomainUserControl
    {
    }
}

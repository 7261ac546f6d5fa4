// Interim: the top-level windows stay out of the build until issues 8 and 9; these are the parts of
// them that App, BusinessCallbacks and AddPopupControl name. Delete this file when they come in.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace LorvoTix
{
    public partial class LauncherWindow : Window
    {
    }
}

/*
 * Code-behind for the waiting indicator. The constructor only loads the XAML layout, and any
 * failure in that load is rethrown unchanged to the caller.
 */
using System;
using System.Windows.Controls;

namespace IxvoRix.CustomUserControls
{
    /// <summary>
    /// WaitingControl.xaml 的交互逻辑
    /// </summary>
    public partial class WaitingControl : UserControl
    {
        public WaitingControl()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

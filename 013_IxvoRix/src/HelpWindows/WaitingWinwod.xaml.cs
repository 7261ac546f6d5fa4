/*
 * Shows a window whose only content is the waiting control declared in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxvoRix.HelpWindows
{
    public partial class WaitingWinwod : Window
    {
        public WaitingWinwod()
        {
            InitializeComponent();
        }

    }
}

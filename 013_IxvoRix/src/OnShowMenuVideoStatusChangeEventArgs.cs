/*
 * Carries the menu-visibility flag sent when the upload window hides.
 */
using System;

namespace IxvoRix
{
    public class OnShowMenuVideoStatusChangeEventArgs : EventArgs
    {
        public bool ShowMenuVideo { get; set; }
    }
}

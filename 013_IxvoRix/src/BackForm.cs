/*
 * A borderless Windows Forms form whose constructor only builds the designer layout.
 */
using System.Windows.Forms;

namespace IxvoRix
{
    public partial class BackForm : Form
    {
        public BackForm()
        {
            InitializeComponent();
        }
    }
}

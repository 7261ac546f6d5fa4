/*
 * Shows a search box that swaps a watermark text block for a query text box and copies typed text
 * into the bindable UserName property. Clicking the watermark or grid reveals the box, and moving
 * the mouse off an empty box brings the watermark back. Outside code can listen to the box's
 * key-up events through QueryTextBoxKeyUp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelroTia.CommonControl {
    public partial class SearchUserControl : UserControl {

        public SearchUserControl() {
            InitializeComponent();
        }

        private void tblWatermark_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                txtQuery.Visibility = Visibility.Visible;
                tblWatermark.Visibility = Visibility.Hidden;
            } catch (Exception) {
                throw;
            }
        }

        private void txtQuery_MouseLeave(object sender, MouseEventArgs e) {
            try {
                // The box is hidden only when it is empty, so a typed query stays visible after
                // the mouse leaves.
                if (string.IsNullOrEmpty(txtQuery.Text)) {
                    tblWatermark.Visibility = Visibility.Visible;
                    txtQuery.Visibility = Visibility.Hidden;
                }

            } catch (Exception) {
                throw;
            }
        }

        #region Custom property.
        public static readonly DependencyProperty UserNameProperty =
           DependencyProperty.Register("UserName", typeof(string), typeof(SearchUserControl), new PropertyMetadata(""));

        public string UserName {
            get {
                return (string)GetValue(UserNameProperty);
            }
            set {
                SetValue(UserNameProperty, value);
            }
        }
        #endregion


        /// <summary>
        /// Handlers are attached straight to the inner text box, so their sender is that text box.
        /// </summary>
        public event KeyEventHandler QueryTextBoxKeyUp {
            add {
                txtQuery.KeyUp += value;
            }
            remove {
                txtQuery.KeyUp -= value;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            tblWatermark.Visibility = Visibility.Hidden;
            // Focus goes to the text box so typing lands in it at once.
            txtQuery.Focus();
            txtQuery.Visibility = Visibility.Visible;
        }

        private void txtQuery_KeyUp(object sender, KeyEventArgs e) {
            // UserName changes only when a key is released, so text changed without a key-up is
            // not copied until the next one.
            UserName = (sender as TextBox).Text;
        }
    }
}

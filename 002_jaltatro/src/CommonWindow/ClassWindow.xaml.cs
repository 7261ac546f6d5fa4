/*
 * Holds a plain window with one centred button and no code beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonWindow
{
	/// <summary>
	/// ClassWindow.xaml 的交互逻辑
	/// </summary>
	public partial class ClassWindow : Window
	{
		public ClassWindow()
		{
			this.InitializeComponent();
        }
    }
}

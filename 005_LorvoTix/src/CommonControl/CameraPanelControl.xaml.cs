/*
 * A WPF control that puts a given CameraView inside the gdCamera grid and offers a popup for
 * picking one of three camera quality levels. A pick sets a pixel cap and the
 * CurrentCameraDefinition dependency property together, copies the cap into
 * CommonInfo.InteractiveInfo for shared use, and throttles the three choice buttons. The max and
 * min buttons swap each other's visibility, and outside code attaches to their clicks through
 * MaxButtonClick and MinButtonClick.
 */
using jaltatro.CourseSub;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LorvoTix.CommonControl
{
	/// <summary>
	/// CameraPanelControl.xaml 的交互逻辑
	/// </summary>
	public partial class CameraPanelControl : UserControl, IComponentConnector
	{
        /// <summary>
        /// Defaults to 1, the same level that the "biaoqing" choice sets, with a cap of 360.
        /// </summary>
        public static readonly DependencyProperty CurrentCameraDefinitionProperty = DependencyProperty.Register("CurrentCameraDefinition", typeof(int), typeof(CameraPanelControl), new PropertyMetadata(1));
        public int CurrentCameraDefinition
        {
            get
            {
                return (int)this.GetValue(CurrentCameraDefinitionProperty);
            }
            set
            {
                this.SetValue(CurrentCameraDefinitionProperty, value);
            }
        }
        //全局 摄像头清晰度
        public int CurrentCameraCap { get; set; }
        ILog logger = LogManager.GetLogger("CameraPanelControl");
        CameraView camera;
        public CameraPanelControl(CameraView cameraView)
        {
            InitializeComponent();
            // Makes the control its own binding source, so bindings such as those to
            // CurrentCameraDefinition resolve against this instance.
            DataContext = this;
            camera = cameraView;
            // A WPF element can have only one visual parent, so the view passed in must not
            // already sit in another panel.
            gdCamera.Children.Add(cameraView);
        }

        private void ShowCamCapPanel_Click(object sender, RoutedEventArgs e)
        {
                popCam.IsOpen = true;
        }

        private void SetCamCapOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                popCam.IsOpen = false;
                Button btn = sender as Button;
                // The tag picks the cap and the level: liuchang gives 240 and 0, biaoqing gives
                // 360 and 1, gaoqing gives 640 and 2. A sender that is not a Button, or has a null
                // Tag, throws here, and the catch below logs it.
                string tag = btn.Tag.ToString();
                if (tag == "liuchang")
                {
                    CurrentCameraCap = 240;
                    CurrentCameraDefinition = 0;
                }
                else if (tag == "biaoqing")
                {
                    CurrentCameraCap = 360;
                    CurrentCameraDefinition = 1;
                }
                else if (tag == "gaoqing")
                {
                    CurrentCameraCap = 640;
                    CurrentCameraDefinition = 2;
                }
                // If the tag matched no branch, the previous cap is copied here, and that cap is 0
                // until the first valid choice.
                CommonInfo.InteractiveInfo.CurrentCameraCap = CurrentCameraCap;
                //切换时连续操作间隔时间限制
               jaltatro.Common.ElementUIUtils.LimitButtonClick(btnBiaoqing,btnLiuchang,btnGaoqing);

            }
            catch (Exception ex)
            {
                logger.Error($"SetCamCapOk_Click:{ex.Message}", ex);
            }

        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            btnMax.Visibility = Visibility.Collapsed;
            btnMin.Visibility = Visibility.Visible;
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            btnMin.Visibility = Visibility.Collapsed;
            btnMax.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The add and remove accessors pass the subscription straight to btnMax.Click, so outside
        /// handlers run together with btnMax_Click's visibility swap.
        /// </summary>
        public event RoutedEventHandler MaxButtonClick
        {
            add { btnMax.Click += value; }
            remove { btnMax.Click -= value; }
        }

        public event RoutedEventHandler MinButtonClick
        {
            add { btnMin.Click += value; }
            remove { btnMin.Click -= value; }
        }

    }
}

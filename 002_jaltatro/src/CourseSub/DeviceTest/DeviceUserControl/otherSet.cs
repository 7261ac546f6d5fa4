/*
 * Shows and stores two options, automatic checking and GPU encoding, keeping the shared
 * OtherSettings object and the app config file in step. InitParams must run before Loaded, because
 * the Loaded handler reads OtherSettings and queries the capture API. The GPU choice is only
 * offered when the config switch does not turn it off and the API reports support. It is locked
 * while a class is running. Each radio button click updates the in-memory settings and then writes
 * the matching config key.
 */
using jaltatro.Entity;
using jaltatro.Help;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CourseSub.DeviceTest.DeviceUserControl
{
    /// <summary>
    /// 其他设置
    /// </summary>
    public partial class OtherSet : UserControl
    {
        ILog logger = LogManager.GetLogger("OtherSet");
        public OtherSet()
        {
            this.InitializeComponent();
            this.Loaded += OtherSet_Loaded;
        }
        EvnevexCaptureApi evnevexCatureApi;
        bool isStartClass = false;
        OtherSettings otherSettings;

        /// <summary>
        /// Needs to run before the control loads, since OtherSet_Loaded reads all three values.
        /// </summary>
        public void InitParams(bool isStartClass, EvnevexCaptureApi evnevexCatureApi, OtherSettings otherSettings)
        {
            this.isStartClass = isStartClass;
            this.evnevexCatureApi = evnevexCatureApi;
            this.otherSettings = otherSettings;
        }

        private void OtherSet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // One of the two radio buttons is checked to match the stored flag. Setting
                // IsChecked from code does not raise Click, so loading never writes the config
                // file.
                bool IsCheck = otherSettings.IsAutoCheck;
                if (IsCheck)
                {
                    ischeck.IsChecked = true;
                }
                else
                {
                    isnocheck.IsChecked = true;
                }

                //是否支持硬件编码
                bool isSupport = false;
                // The "IsCloseGpuEncoder" config key, false when missing, wins over the API. When
                // it is true the API support check is never called.
                bool IsCloseGpuEncoder = ConfigHelper.GetAppSettings4Boolean("IsCloseGpuEncoder", false);
                if (IsCloseGpuEncoder)//客户端开关配置是否关闭
                {
                    isSupport = false;
                }
                else
                {
                    isSupport = evnevexCatureApi.IsSupportGpuEncoderEx();//sdk接口是否支持
                }
                if (isSupport)
                {
                    spGpuEncode.Visibility = Visibility.Visible;
                    bool IsUseGpuEncoder = otherSettings.IsUseGpuEncoder;
                    if (IsUseGpuEncoder)
                    {
                        rdbGpuEncodeYes.IsChecked = true;
                    }
                    else
                    {
                        rdbGpuEncodeNo.IsChecked = true;
                    }
                    // Once class has started the encoder choice is shown but cannot be changed.
                    if (isStartClass)
                    {
                        rdbGpuEncodeYes.IsEnabled = false;
                        rdbGpuEncodeNo.IsEnabled = false;
                    }
                    else
                    {
                        rdbGpuEncodeYes.IsEnabled = true;
                        rdbGpuEncodeNo.IsEnabled = true;
                    }
                }
                else
                {
                    // With no support the section is hidden and "No" is checked. Since no Click is
                    // raised, neither the API nor the stored IsUseGpuEncoder value is changed
                    // here.
                    spGpuEncode.Visibility = Visibility.Collapsed;
                    rdbGpuEncodeNo.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("OtherSet_Loaded Error:" + ex.Message, ex);
            }
        }


        /// <summary>
        /// The in-memory flag is set before the "IsCheck" key is saved. If saving throws, the two
        /// differ until the next click, and the error is only logged.
        /// </summary>
        private void AutoCheckRdbYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                otherSettings.IsAutoCheck = true;
                ConfigHelper.SaveAppSettinsItem("IsCheck", "true");
                logger.Info("IsCheck isOK true");
            }
            catch (Exception ex)
            {
                logger.Error("AutoCheckRdbYes_Click Error:" + ex.Message, ex);
            }
        }

        private void AutoCheckRdbNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                otherSettings.IsAutoCheck = false;
                ConfigHelper.SaveAppSettinsItem("IsCheck", "false");
                logger.Info("IsCheck isOK false");
            }
            catch (Exception ex)
            {
                logger.Error("AutoCheckRdbNo_Click Error:" + ex.Message, ex);
            }
        }


        /// <summary>
        /// The API is told first, so if SetGpuEncoder throws, neither the settings object nor the
        /// config file changes.
        /// </summary>
        private void RdbGpuEncodeYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                evnevexCatureApi.SetGpuEncoder(true);
                otherSettings.IsUseGpuEncoder = true;
                ConfigHelper.SaveAppSettinsItem("IsUseGpuEncoder", "true");
                logger.Info("SetGpuEncoder  true");
            }
            catch (Exception ex)
            {
                logger.Error("RdbGpuEncodeYes_Click Error:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Mirrors the "Yes" handler with false, and the same order applies: API, then settings
        /// object, then the "IsUseGpuEncoder" config key.
        /// </summary>
        private void RdbGpuEncodeNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                evnevexCatureApi.SetGpuEncoder(false);
                otherSettings.IsUseGpuEncoder = false;
                ConfigHelper.SaveAppSettinsItem("IsUseGpuEncoder", "false");
                logger.Info("SetGpuEncoder  false");
            }
            catch (Exception ex)
            {
                logger.Error("RdbGpuEncodeNo_Click Error:" + ex.Message, ex);
            }
        }
    }
}

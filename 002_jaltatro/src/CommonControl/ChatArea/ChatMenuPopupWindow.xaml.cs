/*
 * Value converters for the chat and launcher UI, plus the code-behind of the popup menu shown for
 * a user. The converters map a device type to a bitmap, a check status to an icon path, a list
 * position to an alternating row brush, text to its length, an unread count to a capped label, and
 * a flag to a red or theme-gray brush. Four of them catch any conversion error and return null.
 * The popup reads its DataContext as an OnlineUserEntity. Whenever that context changes, it
 * derives CanOperateUser and CanChatBanndUser from the viewer's UserRole and the target user's
 * role.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using jaltatro.CommonControl.ChatArea;
using jaltatro.Entity.Room;
using jaltatro.Common;
using jaltatro.CommonControl;

namespace jaltatro.CommonControl.ChatArea
{    
	/// <summary>
	/// Converts a login device type number to a BitmapImage from the application's pack resources.
	/// Any number outside the listed device types falls back to the web icon. A value
	/// Convert.ToInt32 cannot handle lands in the catch and yields null.
	/// </summary>
	public class DeviceType2Icon : System.Windows.Data.IValueConverter
    { 
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int status = System.Convert.ToInt32(value);
                string imgPath = "";
                switch (status)
                {
                    case (int)LoginDevType.DeviceName_PC:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/DeviceIcon/icon_web.png";
                        break;
                    case (int)LoginDevType.DeviceName_PC_X:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/DeviceIcon/icon_window.png";
                        break;
                    case (int)LoginDevType.DeviceName_Android:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/DeviceIcon/icon_Android.png";
                        break;
                    case (int)LoginDevType.DeviceName_IOS:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/DeviceIcon/icon_ios.png";
                        break;
                    case (int)LoginDevType.DeviceName_TV:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/DeviceIcon/icon_tv.png";
                        break;
                    case (int)LoginDevType.DeviceName_MAC:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/DeviceIcon/icon_mac.png";
                        break;
                    case (int)LoginDevType.DeviceName_H5:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/DeviceIcon/icon_h5.png";
                        break;
                    default:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/DeviceIcon/icon_web.png";
                        break;
                }
               
                
                if (!string.IsNullOrEmpty(imgPath))
                {
                    // The BitmapImage constructor loads the resource right away, so a missing
                    // image fails here and the catch returns null instead of breaking the binding.
                    Uri src = new Uri(imgPath, UriKind.RelativeOrAbsolute);
                    var imgSoure = new BitmapImage(src);
                    return imgSoure;
                }
                return null;
            }
            catch (Exception )
            {
                return null;
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }

	/// <summary>
	/// Maps a launcher check status to an icon path string, not an ImageSource. Status 0 is
	/// undetected, 1 detecting, 2 fault and 3 normal; any other number gets an icon from the same
	/// folder.
	/// </summary>
	public class ProStatusToIcon : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int status = System.Convert.ToInt32(value);
                string imgPath = "";
                switch (status)
                {
                    case 0:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/Lanuch/icon_undetected.png";
                        break;
                    case 1:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/Lanuch/icon_detection.png";
                        break;
                    case 2:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/Lanuch/icon_malfunction.png";
                        break;
                    case 3:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/Lanuch/icon_normal.png";
                        break;
                    default:
                        imgPath = "pack://application:,,,/evnevex-live;component/Images/Lanuch/icon_web.png";
                        break;
                }


                if (!string.IsNullOrEmpty(imgPath))
                {
                    return imgPath;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }


    }

    /// <summary>
    /// values[0] is the row item and values[1] a list holding it. Both are dynamic, so IndexOf is
    /// bound at run time. Any failure, such as fewer than two values or a second value without
    /// IndexOf, is caught and yields null.
    /// </summary>
    public class OnlineUserItemBackgroundConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                SolidColorBrush result = null;
                dynamic itemContext = values[0];
                dynamic currentContext = values[1];
                int index = currentContext.IndexOf(itemContext);                
                // Odd positions (1, 3, …) get a white brush. Even positions get null and keep the
                // default background, as does a missing item, because IndexOf returns -1 and -1 %
                // 2 is -1 in C#.
                if (index % 2 == 1)
                {
                    result = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                }                
                return result;
            }
            catch (Exception)
            {
                return null;
            }

        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }


    }

    /// <summary>
    /// Returns the string's length as text; for example "hello" gives "5". Null or non-string
    /// values give "0".
    /// </summary>
    public class Text2LengthConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return System.Convert.ToString(0);
                }
                if (value is string)
                {
                    var content = value as string;
                    return System.Convert.ToString(content.Length);
                }
                return System.Convert.ToString(0);
            }
            catch (Exception) 
            { 
				return null; 
            }
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
		}		
	}

    /// <summary>
    /// Caps the unread badge: 100 becomes "99+" and 42 stays "42". A null value converts to 0 and
    /// gives "0". There is no try/catch, so a value Convert.ToInt32 rejects throws out of the
    /// converter.
    /// </summary>
    public class NewMsgCountToText : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var count = System.Convert.ToInt32(value);
            if (count > 99)
            {
                return "99+";
            }
            return System.Convert.ToString(count);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }

    /// <summary>
    /// True gives a new red brush. False, null and non-bool values take the ChatGrayText resource,
    /// which comes out null if that key is missing or is not a SolidColorBrush.
    /// </summary>
    public class BoolToColor4ChatCount : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = value as bool?;
            if (val == true)
            {

                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xFF, 0x00, 0x00)); //True, 红色
            }
            return Application.Current.Resources["ChatGrayText"] as System.Windows.Media.SolidColorBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public partial class ChatMenuPopupWindow : Popup
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger("ChatMenuPopupWindow");
        
        /// <summary>
        /// Role of the viewer who opens the menu. Its change callback is empty, so a new role only
        /// affects the permissions at the next DataContext change.
        /// </summary>
        public static readonly DependencyProperty UserRoleProperty =
            DependencyProperty.Register("UserRole", typeof(UserRole), typeof(ChatMenuPopupWindow), new FrameworkPropertyMetadata(UserRole.None, FrameworkPropertyMetadataOptions.AffectsArrange, UserRoleChanged));
        public UserRole UserRole
        {
            get { return (UserRole)GetValue(UserRoleProperty); }
            set { SetValue(UserRoleProperty, value); }
        }
        private static void UserRoleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Null when the DataContext is not an OnlineUserEntity.
        /// </summary>
        public OnlineUserEntity UserEntity
        {
            get
            {
                if(this.DataContext == null)
                {
                    return null;
                }
                return this.DataContext as OnlineUserEntity;
            }
        }
        /// <summary>
        /// Both permission flags start as true and stay so until a DataContext change sets them.
        /// </summary>
        public static readonly DependencyProperty CanOperateUserProperty = DependencyProperty.Register("CanOperateUser", typeof(bool), typeof(ChatMenuPopupWindow), new PropertyMetadata(true));


        public bool CanOperateUser
        {
            get { return (bool)GetValue(CanOperateUserProperty); }
            set { SetValue(CanOperateUserProperty, value); }
        }
        public static readonly DependencyProperty CanChatBanndUserProperty = DependencyProperty.Register("CanChatBanndUser", typeof(bool), typeof(ChatMenuPopupWindow), new PropertyMetadata(true));

        public bool CanChatBanndUser
        {
            get { return (bool)GetValue(CanChatBanndUserProperty); }
            set { SetValue(CanChatBanndUserProperty, value); }
        }
        public ChatMenuPopupWindow()
        {
            InitializeComponent();
            // Permissions are recomputed each time the popup is pointed at another user through
            // its DataContext.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ChatMenuPopupWindow_DataContextChanged1);
        }

        void ChatMenuPopupWindow_DataContextChanged1(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A student or inspector viewer can never operate on users. This branch leaves
            // CanChatBanndUser at its previous value.
            if (this.UserRole == UserRole.Student || this.UserRole == UserRole.Inspector)
            {
                this.CanOperateUser = false;
                return;
            }
            var userItem = this.UserEntity;
            if (userItem != null)
            {
                // Only students, inspectors and role 15 can be operated on, but chat banning is
                // limited to students and inspectors, so a role-15 user gets the menu without the
                // ban. When the context is null or not a user, both flags keep their previous
                // values.
                this.CanOperateUser = (userItem.userRole == (int)UserRole.Student || userItem.userRole == (int)UserRole.Inspector || userItem.userRole == 15);
                this.CanChatBanndUser = (userItem.userRole == (int)UserRole.Student || userItem.userRole == (int)UserRole.Inspector);
            }

        }
        void ChatMenuPopupWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }
    }
}

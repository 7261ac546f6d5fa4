/*
 * Holds one pen device's hardware address, name and selected flag, and raises PropertyChanged with
 * the property's name after each assignment so bound screen elements refresh.
 */
namespace IxvoRix.HelpWindows
{
    public class HypenInfoEntity : System.ComponentModel.INotifyPropertyChanged
    {
        private string _macAddr;
        public string MacAddr
        {
            get
            {
                return _macAddr;
            }
            set
            {
                _macAddr = value;
                // The event is null until something subscribes, so the check avoids invoking a
                // null delegate; notice fires on every set, even for an unchanged value.
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MacAddr"));
            }
        }

        private string _deviceName;
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DeviceName"));
            }
        }

        private bool _isSelect;
        public bool IsSelect
        {
            get
            {
                return _isSelect;
            }
            set
            {
                _isSelect = value;
                // Raised even when the flag is set to its current value.
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsSelect"));
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

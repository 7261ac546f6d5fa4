/*
 * Holds one device entry (an address, a name and a selection flag) for data binding. Each setter
 * stores the value and then raises PropertyChanged with that property's name. It does so even when
 * the value is unchanged, so bound views refresh on every assignment.
 */
using System.ComponentModel;

namespace CalviMex
{
    public class PridalinInfoEntity : INotifyPropertyChanged
    {
        private string _macAddr;
        public string MacAddr
        {
            get { return _macAddr; }
            set { _macAddr = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MacAddr")); }
        }

        private string _deviceName;
        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceName")); }
        }

        private bool _isSelect;
        public bool IsSelect
        {
            get { return _isSelect; }
            set { _isSelect = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelect")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

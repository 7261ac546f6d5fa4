/*
 * Represents one participant in a room's online list for data binding. Each stateful property
 * compares the new value with the stored one, stores it, and raises PropertyChanged only when the
 * value differs. isShowRolePannel and roleText are computed from userRole and raise no
 * notification of their own. Equality and hashing use userCode alone, so the same user fetched
 * twice counts as one entry in lists and sets.
 */
using jaltatro.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace jaltatro.Entity.Room
{
    public class OnlineUserEntity : INotifyPropertyChanged, IEquatable<OnlineUserEntity>
    {
        /// <summary>
        /// These three start as true, so a new participant counts as online, with the
        /// other-terminal camera shown and the microphone control shown until the code sets them
        /// otherwise.
        /// </summary>
        private bool _isOnline = true;
        private bool _isShowOtherCameraOpen = true;
        private bool _isShowOperateMic = true;
        private string _avatar;
        private bool _isSpeaking;
        private bool _isMicOpen;
        private bool _isCameraOpen;
        private bool _isOnlySound;
        private bool _isSelf;
        private bool _isChatBannd;
        private bool _isShowOperateVolume;
        public event PropertyChangedEventHandler PropertyChanged;
        public string userName { get; set; }
        public string avatar
        {
            get
            {
                return _avatar;
            }
            set
            {
                // The comparison happens before the assignment, so handlers that run afterwards
                // read the new value. Strings compare by value, so setting an equal string raises
                // nothing.
                var isChanged = _avatar != value;
                _avatar = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("avatar"));
                }
            }
        }

        public int? status { get; set; }

        public string userCode { get; set; }
        /// <summary>
        /// 登录设备 0-pc 1-mobile
        /// </summary>
        public int? deviceType { get; set; }
        public string id { get; set; }
        /// <summary>
        /// 是否允许互动 
        /// 2 允许发言  3 禁言
        /// </summary>
        public int? allowSpeak { get; set; }
        /// <summary>
        /// 当前用户身份
        /// 主讲 10  助教 15 巡视员 16
        /// </summary>
        public int? userRole { get; set; } = 20;
        // isBlackUser true:在黑名单中 false: 不在
        public bool isBlackUser { get; set; }
        //是否临时用户
        public bool isTemp { get; set; }
        public bool isOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                bool isOnlie = this._isOnline != value;
                this._isOnline = value;
                if (isOnlie)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isOnline"));
                }
            }
        }
        /// <summary>
        /// True only for roles 10, 15 and 16. With the default userRole of 20, or with null, it is
        /// false. It has no setter and raises no notification, so a binding to it does not refresh
        /// when userRole changes.
        /// </summary>
        public bool isShowRolePannel
        {
            get
            {
                if (userRole == Const.USER_ROLE_TEACHER || userRole == Const.USER_ROLE_ASSISTANT || userRole == Const.USER_ROLE_INSPECTOR)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Maps the same three roles to labels; for example, 15 gives 助教. Any other value,
        /// including null (an int? compared with a constant is false when null), gives an empty
        /// string.
        /// </summary>
        public string roleText
        {
            get
            {
                if (userRole == Const.USER_ROLE_TEACHER)
                {
                    return "主讲";
                }
                if (userRole == Const.USER_ROLE_ASSISTANT)
                {
                    return "助教";
                }
                if (userRole == Const.USER_ROLE_INSPECTOR)
                {
                    return "巡视员";
                }
                return "";
            }
        }
        /// <summary>
        /// 是否正在说话
        /// </summary>
        public bool isSpeaking
        {
            get
            {
                return _isSpeaking;
            }
            set
            {
                bool isChanged = this._isSpeaking != value;
                this._isSpeaking = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isSpeaking"));
                }
            }
        }


        /// <summary>
        /// 麦克风是否开启
        /// </summary>
        public bool isMicOpen
        {
            get
            {
                return _isMicOpen;
            }
            set
            {
                var isChanged = this._isMicOpen != value;
                this._isMicOpen = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isMicOpen"));
                    // A change of microphone state also raises isShowOnlySoundIcon, so bindings on
                    // that name refresh. The camera and isOnlySound setters do the same.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isShowOnlySoundIcon"));
                }
            }
        }

        /// <summary>
        /// 用户其它终端camera的状态
        /// </summary>
        public bool isShowOtherCameraOpen
        {
            get
            {
                return _isShowOtherCameraOpen;
            }
            set
            {
                var isChanged = this._isShowOtherCameraOpen != value;
                this._isShowOtherCameraOpen = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isShowOtherCameraOpen"));
                }
            }
        }

        /// <summary>
        /// 摄像头是否开启
        /// </summary>
        public bool isCameraOpen
        {
            get
            {
                return _isCameraOpen;
            }
            set
            {
                var isChanged = this._isCameraOpen != value;
                this._isCameraOpen = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isCameraOpen"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isShowOnlySoundIcon"));
                }
            }
        }

        public bool isOnlySound
        {
            get
            {
                return _isOnlySound;
            }
            set
            {
                var isChanged = this._isOnlySound != value;
                this._isOnlySound = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isOnlySound"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isShowOnlySoundIcon"));
                }
            }
        }

        /// <summary>
        /// 只有声音（麦克风开着，画面关闭或只听声音）时显示的图标
        /// </summary>
        public bool isShowOnlySoundIcon
        {
            get { return isMicOpen && (!isCameraOpen || isOnlySound); }
        }

        /// <summary>
        /// 是否是自己
        /// </summary>
        public bool isSelf
        {
            get
            {
                return _isSelf;
            }
            set
            {
                var isChanged = this._isSelf != value;
                this._isSelf = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isSelf"));
                }
            }
        }

        /// <summary>
        /// 聊天是否被禁用
        /// </summary>
        public bool isChatBannd
        {
            get
            {

                return _isChatBannd;
            }
            set
            {
                var isChanged = this._isChatBannd != value;
                this._isChatBannd = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isChatBannd"));
                }
            }
        }

        public bool isShowOperateMic
        {
            get {
                return _isShowOperateMic;
            }
            set
            {
                bool isChanged = this._isShowOperateMic != value;
                this._isShowOperateMic = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isShowOperateMic"));
                }
            }
        }
        /// <summary>
        /// 操作程度条显示策略
        /// </summary>
        public bool isShowOperateVolume {
            get
            {
                return _isShowOperateVolume;
            }
            set
            {
                bool isChanged = this._isShowOperateVolume != value;
                this._isShowOperateVolume = value;
                if (isChanged)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isShowOperateVolume"));
                }
            }

        }

        /// <summary>
        /// The 'as' cast returns null for any other type, and the typed overload then returns
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as OnlineUserEntity);
        }

        public bool Equals(OnlineUserEntity other)
        {
            // Users with the same userCode are equal even when every other field differs, and two
            // users with null codes are equal too. 'other != null' goes through the overloaded
            // operator, which resolves null itself without calling back into this method, so there
            // is no recursion.
            return other != null &&
                   userCode == other.userCode;
        }

        public override int GetHashCode()
        {
            // Hashes only userCode, to match Equals. A null code hashes to 0, which gives
            // -881225321. userCode is settable, so changing it while the object is in a hash set
            // or is a dictionary key leaves it filed under the old hash.
            return -881225321 + EqualityComparer<string>.Default.GetHashCode(userCode);
        }

        public static bool operator ==(OnlineUserEntity entity1, OnlineUserEntity entity2)
        {
            // The default comparer returns true for two nulls and false when only one is null.
            // Otherwise it calls Equals(OnlineUserEntity), so == compares by userCode and not by
            // reference.
            return EqualityComparer<OnlineUserEntity>.Default.Equals(entity1, entity2);
        }

        public static bool operator !=(OnlineUserEntity entity1, OnlineUserEntity entity2)
        {
            return !(entity1 == entity2);
        }
    }
}

/*
 * Delegate types and the BusinessCallbacks hub that relays window, live-class, connection,
 * online-user and local-recording notifications. Code holding a shared instance subscribes to an
 * event, and other code raises it by calling the matching public method, which forwards its
 * arguments unchanged to every subscriber. Each raise method does nothing when no handler is
 * attached. Handlers run synchronously on the caller's thread in subscription order, and an
 * exception thrown by one handler reaches the caller and skips the handlers after it. The class
 * keeps no state beyond these subscriber lists.
 */
using jaltatro.Entity.Room;
using System;

namespace LorvoTix.Business
{
    public delegate void OnAssistantWindowClosedHandler(bool isReload);

    public delegate void OnAssistantWindowLoadedHandler(AssistantWindow assistantWindow);

    public delegate void OnCreateScreenShotRecordHandle();

    public delegate void OnHomePageWindowClosedHandler(bool isReload);

    public delegate void OnHomePageWindowCreateHandler(HomePageWindow homePageWin);

    public delegate void OnHomePageWindowLoadedHandler(HomePageWindow homePageWin);

    public delegate void OnHypenConnectChangedHandler(HomePageWindow window, bool isConnected);

    public delegate void OnLiveClassBeforeEndedHandler(HomePageWindow homePageWin);

    public delegate void OnLiveClassEndedHandler(HomePageWindow homePageWin);

    public delegate void OnLiveClassStartedHandler(HomePageWindow homePageWin);

    /// <summary>
    /// isStart, filePath and time go from the raiser to the handlers as given, and nothing here
    /// checks or converts them.
    /// </summary>
    public delegate void OnLocalRecordStatusChangedHandler(HomePageWindow window, bool isStart, string filePath, long time);

    /// <summary>
    /// Carries the raw window-procedure arguments, so handlers get every message the raiser
    /// forwards and must filter on msg themselves.
    /// </summary>
    public delegate void OnReceiveWindowMessageHandler(HomePageWindow window, IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// The user object is passed on as given, with no null check.
    /// </summary>
    public delegate void OnUserOnlineStatusChangedHandler(HomePageWindow window, bool isOnline, OnlineUserEntity user);

    public delegate void OnWindowClosed4JoinCodeChangedHandler();

    public class BusinessCallbacks
    {
        public event OnHomePageWindowCreateHandler OnHomePageWindowCreate;

        public event OnHomePageWindowLoadedHandler OnHomePageWindowLoaded;

        public event OnLiveClassStartedHandler OnLiveClassStarted;

        public event OnLiveClassEndedHandler OnLiveClassEnded;

        public event OnLiveClassBeforeEndedHandler OnLiveClassBeforeEnded;

        public event OnCreateScreenShotRecordHandle OnCreateScreenShotRecord;

        public event OnHomePageWindowClosedHandler OnHomePageWindowClosed;

        public event OnAssistantWindowLoadedHandler OnAssistantWindowLoaded;

        public event OnAssistantWindowClosedHandler OnAssistantWindowClosed;

        public event OnReceiveWindowMessageHandler OnReceiveWindowMessage;

        public event OnHypenConnectChangedHandler OnHypenConnectChanged;

        public event OnUserOnlineStatusChangedHandler OnUserOnlineStatusChanged;

        public event OnLocalRecordStatusChangedHandler OnLocalRecordStatusChanged;

        public event OnWindowClosed4JoinCodeChangedHandler OnWindowClosed4JoinCodeChanged;

        /// <summary>
        /// Each raise method below has the same form: it invokes its event with its own arguments,
        /// and the ?. operator makes a call with no subscribers a no-op.
        /// </summary>
        public void HomePageWindowCreate(HomePageWindow win)
        {
            OnHomePageWindowCreate?.Invoke(win);
        }

        public void HomePageWindowLoaded(HomePageWindow win)
        {
            OnHomePageWindowLoaded?.Invoke(win);
        }

        public void LiveClassStarted(HomePageWindow win)
        {
            OnLiveClassStarted?.Invoke(win);
        }

        public void LiveClassEnded(HomePageWindow win)
        {
            OnLiveClassEnded?.Invoke(win);
        }

        public void LiveClassBeforeEnded(HomePageWindow win)
        {
            OnLiveClassBeforeEnded?.Invoke(win);
        }

        /// <summary>
        /// Has the same no-subscriber behavior as the other raise methods, written as an explicit
        /// null check.
        /// </summary>
        public void CreateScreenShotRecord()
        {
            if (OnCreateScreenShotRecord != null)
            {
                OnCreateScreenShotRecord();
            }
        }

        /// <summary>
        /// isReload gets no meaning in this class and is handed to the handlers unchanged.
        /// </summary>
        public void HomePageWindowClosed(bool isReload)
        {
            OnHomePageWindowClosed?.Invoke(isReload);
        }

        public void AssistantWindowLoaded(AssistantWindow win)
        {
            OnAssistantWindowLoaded?.Invoke(win);
        }

        public void AssistantWindowClosed(bool isReload)
        {
            OnAssistantWindowClosed?.Invoke(isReload);
        }

        /// <summary>
        /// Raisers call this from a message hook with the hwnd, msg, wParam and lParam they
        /// received.
        /// </summary>
        public void ReceiveWindowMessage(HomePageWindow window, IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            OnReceiveWindowMessage?.Invoke(window, hwnd, msg, wParam, lParam);
        }

        public void HypenConnectChanged(HomePageWindow window, bool isConnected)
        {
            OnHypenConnectChanged?.Invoke(window, isConnected);
        }

        public void UserOnlineStatusChanged(HomePageWindow window, bool isOnline, OnlineUserEntity user)
        {
            OnUserOnlineStatusChanged?.Invoke(window, isOnline, user);
        }

        public void LocalRecordStatusChanged(HomePageWindow window, bool isStart, string filePath, long time)
        {
            OnLocalRecordStatusChanged?.Invoke(window, isStart, filePath, time);
        }

        public void WindowClosed4JoinCodeChanged()
        {
            OnWindowClosed4JoinCodeChanged?.Invoke();
        }
    }
}

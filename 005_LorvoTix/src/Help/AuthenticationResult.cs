/*
 * Enums for authentication: AuthenticationStep names the stages reached, and AuthenticationResult
 * names the outcomes.
 */
namespace LorvoTix.Help
{
    public enum AuthenticationStep
    {
        GetRoomInfoSuccess,
        ConnectImSuccess,
        ConnectImFailed,
        /// <summary>
        /// NONE has the implicit value 3, so default(AuthenticationStep) is GetRoomInfoSuccess, not
        /// NONE.
        /// </summary>
        NONE,
        GetTimSigSuccess,
        GetLoginInfoSuccess,
        GetJoinCodeSuccess,
        ConnectVideoSuccess,
        All,
    }

    public enum AuthenticationResult
    {
        Success=0,
        NoEnter,
        AuthFailed,
        GetTimSigError,
        GetRoomInfoError,
        ImConnectFailed,
        ImConnectFailed_TimLogin,
        ImConnectFailed_JoinGroup,

        Exit,
        OtherError,
        AuthStatusError_Logined,

        /// <summary>
        /// Members above take implicit values from 0 up to 10 (AuthStatusError_Logined), and these
        /// three take explicit values.
        /// </summary>
        JoinCodeExpire = 100100203,
        EntryTimeError = 100100204,
        SystemTimeError = 100100205
    }

}

/*
 * Join-code authentication reply whose data payload holds group, user type and code, role, auth
 * status, message sequence and a string roomId.
 */
namespace jaltatro.Entity
{
    public class JoinCodeAuthenticationEntity : BaseEntity
    {
        public JoinCodeAuthentication data { get; set; }
    }

    public class JoinCodeAuthentication
    {
        public string groupId;
        public string userType;
        public int messageSequence;
        public int roleType;
        public int liveAuthStatus;
        public string liveUserCode;
        public string roomId;

    }
}

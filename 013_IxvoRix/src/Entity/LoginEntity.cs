/*
 * Holds a login result: a success flag, a session id and the account name.
 */
namespace IxvoRix.Entity
{
    public class LoginEntity
    {
        public bool Success { get; set; }
        public string SessionId4Pad { get; set; }
        public string LoginAccount { get; set; }
    }
}

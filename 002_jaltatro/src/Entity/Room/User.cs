/*
 * User response types. UserEntity wraps one User; UserList holds SUser items; UserSessionEntity
 * wraps a session string. User and SUser declare the same members, so code that fills one from the
 * other has to copy each field.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Room
{
    public class UserEntity :BaseEntity
    {
        /// <summary>
        /// Not initialized, so data is null until set.
        /// </summary>
        public User data { get; set; }
    }

    public class User
    {
        public int id { get; set; }

        public string sysUserCode { get; set; }

        public string sysUserAccount { get; set; }

        public string orgCode { get; set; }

        public string sysUserName { get; set; }

        public int status { get; set; }

        public int userRole { get; set; }

        public int loginStatus { get; set; }

        public int loginFailedCountContinued { get; set; }

        public int partnerId { get; set; }

        public string appKey { get; set; }

        public string appName { get; set; }

        public string template { get; set; }
    }

    public class UserList : BaseEntity
    {
        /// <summary>
        /// Starts as an empty list, so callers can add without a null check.
        /// </summary>
        public List<SUser> SUserList { get; set; } = new List<SUser>();
    }


    public class SUser
    {
        public int id { get; set; }

        public string sysUserCode { get; set; }

        public string sysUserAccount { get; set; }

        public string orgCode { get; set; }

        public string sysUserName { get; set; }

        public int status { get; set; }

        public int userRole { get; set; }

        public int loginStatus { get; set; }

        public int loginFailedCountContinued { get; set; }

        public int partnerId { get; set; }

        public string appKey { get; set; }

        public string appName { get; set; }

        public string template { get; set; }
    }



    public class UserSessionEntity : BaseEntity
    {
        public UserSessionData data { get; set; }
    }

    public class UserSessionData
    {
        public string session { get; set; }
    }
}

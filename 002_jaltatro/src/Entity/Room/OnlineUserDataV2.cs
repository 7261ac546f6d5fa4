/*
 * Holds a list of OnlineUserEntity plus a separate UserCount, which is not derived from the list.
 */
using System.Collections.Generic;

namespace jaltatro.Entity.Room
{
    public class OnlineUserDataV2
    {
        public List<OnlineUserEntity> OnlineUserList { get; set; }
        public int UserCount { get; set; }
    }
}

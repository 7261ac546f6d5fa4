/*
 * Record of a teacher's online state: user and subject codes and names, status, online time,
 * record id and code, branch, org and question id, all kept as strings.
 */
namespace IxvoRix.Entity
{
    public class TeacherOnlineStatus
    {
        public string userCode { get; set; }

        public string userName { get; set; }

        public string status { get; set; }

        public string onlineTime { get; set; }

        public string subjectCode { get; set; }

        public string subjectName { get; set; }

        public string onlineRecordId { get; set; }

        public string onlineRecordCode { get; set; }

        public string branchCode { get; set; }
        public string orgCode { get; set; }

        public string questionId { get; set; }
    }
}

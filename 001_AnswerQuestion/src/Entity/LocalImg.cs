/*
 * Describes one answer image saved on disk, with its path, name, suffix and size, as read when the
 * answer is uploaded.
 */
namespace AnswerQuestion.Entity
{
    /// <summary>
    /// 本地答案图片
    /// </summary>
    public class LocalImg
    {
        public string localPath { get; set; }

        public string attachmentName { get; set; }

        public string suffix { get; set; }

        public long attachmentSize { get; set; }
    }
}

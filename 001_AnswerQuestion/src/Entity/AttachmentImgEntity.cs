/*
 * Pairs one downloaded question image with its attachment id, its question code and its own ink
 * canvas, so an answer drawn on it stays with that image.
 */
using BztCustomCanvas;
using System.Windows.Media;

namespace AnswerQuestion.Entity
{
    /// <summary>
    /// 问题的一张图片，带自己的答题画板
    /// </summary>
    public class AttachmentImgEntity
    {
        public int AttachmentId { get; set; }

        public ImageSource ImgSrc { get; set; }

        /// <summary>
        /// 画在这张图上的答案，关闭答题窗口后仍保留
        /// </summary>
        public BztInkCanvas BztInkCanvas { get; set; }

        public string DoubtCode { get; set; }
    }
}

/*
 * Offers a fixed list of twenty emoji as Emotion objects, built once. Each character is passed as
 * both constructor arguments.
 */
using jaltatro.Entity;
using System.Collections.Generic;
using System.Linq;

namespace jaltatro.Common
{
    /// <summary>
    /// 聊天表情：Tag 为插入到消息中的文本，Resource 为显示用的字符
    /// </summary>
    public class EmotionHelper
    {
        private static readonly string[] EMOJIS = { "😀", "😁", "😂", "😊", "😍", "😘", "😜", "😎", "😢", "😭", "😡", "😱", "👍", "👎", "👏", "🙏", "💪", "🌹", "❤", "🎉" };

        public static List<Emotion> Emotions { get; } = EMOJIS.Select(e => new Emotion(e, e)).ToList();
    }
}

/*
 * TextBox that measures its text length against MaxTextCount (default 200) and inserts emoji text
 * at the caret. IsTextCountOver only reports when the length exceeds the limit; no code here
 * blocks typing past it.
 */
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.ChatArea
{
    /// <summary>
    /// 聊天输入框：按字数限制，表情以文字插入到光标处
    /// </summary>
    public class ChatInputTextBox : TextBox
    {
        public static readonly DependencyProperty MaxTextCountProperty =
            DependencyProperty.Register("MaxTextCount", typeof(int), typeof(ChatInputTextBox), new PropertyMetadata(200));

        public int MaxTextCount
        {
            get { return (int)GetValue(MaxTextCountProperty); }
            set { SetValue(MaxTextCountProperty, value); }
        }

        /// <summary> 当前字数 </summary>
        public int TextCount { get { return Text.Length; } }

        public bool IsTextCountOver { get { return TextCount > MaxTextCount; } }

        public void InsertEmoji(string emoji, object emojiImage)
        {
            int index = CaretIndex;
            // Assigning Text moves the caret, so the saved index is moved past the insert.
            // Example: caret at 3 plus a 7-character emoji leaves the caret at 10.
            Text = Text.Insert(index, emoji);
            CaretIndex = index + emoji.Length;
        }
    }
}

/*
 * Pairs a tag with a resource string; the constructor sets both, and both stay writable
 * afterwards.
 */
namespace jaltatro.Entity
{
    public class Emotion
    {
        public Emotion(string tag, string res)
        {
            this.Tag = tag;
            this.Resource = res;
        }
        public string Tag { get; set; }
        public string Resource { get; set; }
    }
}

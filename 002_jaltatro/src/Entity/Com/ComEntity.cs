/*
 * Plain data holders: an immutable key-value pair, a toast payload with type and text, and an
 * upload result that adds a string to BaseEntity.
 */
namespace jaltatro.Entity.Com {
    public class ComEntity {
        public ComEntity(string key, string value) {
            Key = key;
            Value = value;
        }
        public string Key { get; private set; }
        public string Value { get; private set; }
    }

    public class ToastMessageEntity {
        public string type { get; set; }
        public string msg { get; set; }
    }

    public class UploadFileEntity : BaseEntity{
        public string data { get; set; }
    }
}

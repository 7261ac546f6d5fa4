namespace SelviTix.Entity
{
    public class ComEntity
    {
        public ComEntity(string key, string value)
        {
            Key = key;
            Value = value;
        }
        public string Key { get; private set; }
        public string Value { get; private set; }
    }
}

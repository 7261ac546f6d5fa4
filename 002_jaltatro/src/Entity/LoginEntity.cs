/*
 * Login reply that carries a Login payload in data beside BaseEntity's fields.
 */
namespace jaltatro.Entity
{
    public class LoginEntity : BaseEntity
    {
        public Login data { get; set; }
    }
}

/*
 * Holds a response's code, business code and business message, and works out the success flag from
 * code.
 */
namespace IxvoRix.Entity
{
    public class BaseEntity
    {
        public int? code { get; set; }
        private bool _success;

        public bool success
        {
            get
            {
                // 实际是code字段控制的success 
                if (code != null)
                {
                    // Any non-null code overrides the setter. For example, code 0 with success set
                    // to true still reads false.
                    return code == 1;
                }
                return _success;
            }
            set
            { _success = value; }
        }

        public string bizCode { get; set; }

       
        public string bizMsg { get; set; }
    }
}

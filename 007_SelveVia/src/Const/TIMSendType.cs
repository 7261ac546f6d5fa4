/*
 * Selects whether a send goes to a C2C peer or to a group.
 */
namespace SelveVia.Const
{
    public enum TIMSendType
    {
        C2C,
        Group
    }
}

/*
 * Login device kinds with fixed numeric values. Any code that converts them to numbers depends on
 * these exact values.
 */
namespace jaltatro.Common
{
    /// <summary>
    /// 登录设备类型，值同 Const.DEVICE_TYPE_*
    /// </summary>
    public enum LoginDevType
    {
        DeviceName_PC = 10,
        DeviceName_PC_X = 11,
        DeviceName_MAC = 12,
        DeviceName_Android = 30,
        DeviceName_IOS = 31,
        DeviceName_H5 = 32,
        DeviceName_TV = 40
    }
}

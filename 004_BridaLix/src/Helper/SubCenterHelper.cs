/*
 * Maps a user code to a sub-center path. The part before the first underscore is the platform
 * code, so "ab_12" gives "ab" and the path "/ab". Without a platform code, the city path from
 * App.BizParams is used.
 */
namespace BridaLix.Helper
{
    /// <summary>
    /// 分中心：用户编码以其平台编码开头（"平台编码_编号"），每个分中心的接口在市级地址下的"/平台编码"路径
    /// </summary>
    public static class SubCenterHelper
    {
        /// <summary>
        /// 从用户编码取出平台编码，取不到返回null
        /// </summary>
        public static string GetPlatformCodeFromUserCode(string userCode)
        {
            if (string.IsNullOrEmpty(userCode))
            {
                return null;
            }
            int index = userCode.IndexOf('_');
            // The index > 0 test also rejects a leading underscore, so "_12" yields null.
            return index > 0 ? userCode.Substring(0, index) : null;
        }

        /// <summary>
        /// 平台编码对应的分中心路径；没有平台编码时为本课程的市级路径
        /// </summary>
        public static string GetSubCenterPathByPlatformCode(string platformCode)
        {
            if (string.IsNullOrEmpty(platformCode))
            {
                return App.BizParams.cityPath;
            }
            return "/" + platformCode;
        }
    }
}

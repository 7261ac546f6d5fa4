/*
 * Shared settings: flow codes selecting the microphone (0) or speaker (1) endpoints.
 */
namespace SelviTix
{
    public class Const
    {
        public static string CourseUrl = "";

        public static int DeviceMicFlow = 0;
        public static int DeviceSpkFlow = 1;
        public static float boost = 20.0f; 
    }
}

/*
 * Camera start options; watermarking is on by default, while the text, sizes and position stay
 * null or zero until set.
 */
namespace jaltatro.Entity.CommonParams {
    public class StartCameraParams {
        public bool IsUseWatermark { get; set; } = true;
        public string Watermark { get; set; }
        public int CamVer { get; set; }
        public int CamHor { get; set; }
        public int WatermarkCameraPostion { get; set; }
    }
}

using SelviTix;
using Xunit;

namespace Classroom.Tests
{
    public class RecoderAssistTests
    {
        [Fact]
        public void CaptureCallbackReadsMicAndSpkLevels()
        {
            var api = new EvnevexCaptureApi();
            int mic = -1, spk = -1;
            api.MicValum += v => mic = v;
            api.SpkValume += v => spk = v;
            api.PrintfMessageCallback(0, null);
            api.PrintfMessageCallback(0, "mic and spk level is 3,7");
            Assert.Equal(3, mic);
            Assert.Equal(7, spk);
        }

        [Fact]
        public void PushThatCannotStartReportsFailure()
        {
            // No capture library here: the push fails, and a result of 0 or less makes the recorder send stopRtmp.
            int result = new EvnevexCaptureApi().StartRecordStream(15, 1920, 1080, "rtmp://127.0.0.1:1/live", "rec.flv");
            Assert.True(result <= 0);
        }
    }
}

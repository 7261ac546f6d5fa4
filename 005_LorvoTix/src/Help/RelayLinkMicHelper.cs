/*
 * Relays a local FLV source to an RTMP target through a blocking native call on a background
 * thread. A 4-byte unmanaged int is shared with that call by pointer: StartRelayRtmpFile writes 1
 * before launching the thread, StopRelay writes 0, and the finalizer frees it.
 */
using jaltatro.Help;
using log4net;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LorvoTix.Help
{
    /// <summary>
    /// RTMP中继：FLV -> RTMP
    /// </summary>
    public class RelayLinkMicHelper
    {
        private ILog logger = LogManager.GetLogger("RelayLinkMicHelper");

        private String flvFile;
        private String rtmpFile;
        private int port;

        /// <summary>
        /// Allocated once per instance and freed only in the finalizer, so this object must stay
        /// alive while the relay thread uses the pointer.
        /// </summary>
        private IntPtr bContinue = Marshal.AllocCoTaskMem(4);
        private Thread _recordThread;

        public delegate void RelayRtmpError(int result);
        public event RelayRtmpError OnRelayRtmpError;

        public RelayLinkMicHelper(String flvFile, String rtmpFile, int port)
        {
            this.flvFile = flvFile;
            this.rtmpFile = rtmpFile;
            this.port = port;
        }

        public void StartRelayRtmpFile()
        {
            Marshal.WriteInt32(bContinue, 1);
            _recordThread = new Thread(() =>
            {
                try
                {
                    logger.Info(string.Format("开始转推推流 RelayRtmpFile: flvFile={0}, rtmpFile={1}, port={2}",flvFile, rtmpFile, port));

                    // Blocks this thread until the native relay returns; a negative result is
                    // passed to OnRelayRtmpError on this same thread.
                    int ret = EvnevexCaptureApi.RelayRtmpFile(flvFile, rtmpFile, port, bContinue);

                    logger.Info("结束转推推流 RelayRtmpFile:" + ret);

                    if (ret < 0 && OnRelayRtmpError != null)
                    {
                        OnRelayRtmpError(ret);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("StartRecordStream" + ex.Message, ex);
                }
            });
            _recordThread.Start();
        }

        public void StopRelay()
        {
            logger.Info("结束转推：flvFile=" + flvFile + ", rtmpFile=" + rtmpFile);
            // Only clears the flag; it does not wait for the relay thread to finish.
            Marshal.WriteInt32(bContinue, 0);
        }

        public string GetLocalRtmpUrl()
        {
            return string.Format("tcp://127.0.0.1:{0}", this.port);
        }

        ~RelayLinkMicHelper()
        {
            Marshal.FreeCoTaskMem(bContinue);
        }
    }
}

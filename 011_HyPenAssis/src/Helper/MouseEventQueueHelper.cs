/*
 * Replays queued pen events as native mouse presses, releases and moves on a dedicated
 * high-priority worker thread. Callers get the one shared instance, push PenMouseEvent items
 * through EnqueueMouseEvent from any thread, and start the worker with StartMouseEventThread.
 * Every 20 ms the worker takes the queue lock and handles at most one event or merged group. Two
 * flags set from outside, canvas saving and canvas push rendering, hold back replay while set, but
 * each clears itself after 30 ticks that find events waiting. When more than 20 events are
 * waiting, light moves are collapsed and neighbouring moves averaged to catch up.
 */
using log4net;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace HyPenAssis.Helper
{
    public class MouseEventQueueHelper
    {
        /// <summary>
        /// Lazily created single instance handed out by GetInstance.
        /// </summary>
        private static MouseEventQueueHelper _this;
        private ILog logger = LogManager.GetLogger("MouseEventQueueHelper");
        /// <summary>
        /// FIFO of pending events, also used as the lock object by EnqueueMouseEvent and the worker
        /// loop.
        /// </summary>
        private System.Collections.Generic.Queue<PenMouseEvent> mouseEventQueue = new System.Collections.Generic.Queue<PenMouseEvent>();
       
        /// <summary>
        /// Private, so instances come only from GetInstance. If the native metrics call throws, the
        /// error is logged and the primary screen size reported by WPF is used instead, truncated
        /// to int.
        /// </summary>
        private MouseEventQueueHelper()
        {
            try
            {
                this.ScreenWidth = MouseEventQueueHelper.GetSystemMetrics(0);
                this.ScreenHeight = MouseEventQueueHelper.GetSystemMetrics(1);
            }
            catch (Exception ex) {
                this.logger.Error("获取屏幕尺寸错误:"+ex.Message,ex);
                this.ScreenWidth = (int)SystemParameters.PrimaryScreenWidth;
                this.ScreenHeight = (int)SystemParameters.PrimaryScreenHeight;
            }
        }

        /// <summary>
        /// Native mouse injection entry points; the worker passes each event's X, Y and Flag
        /// unchanged and ignores the returned int.
        /// </summary>
        [DllImport("EvnevexApiHelper.dll")]
        public static extern int MouseMove(int x, int y, int flag);

        [DllImport("EvnevexApiHelper.dll")]
        public static extern int MouseLeftDown(int x, int y, int flag);

        [DllImport("EvnevexApiHelper.dll")]
        public static extern int MouseLeftUp(int x, int y, int flag);



        /// <param name="nIndex">0:屏幕宽度;1:屏幕高度</param>
        [DllImport("user32")]
        public static extern int GetSystemMetrics(int nIndex);

        public int ScreenWidth { get; private set; }

        public int ScreenHeight { get; private set; }

        public static MouseEventQueueHelper GetInstance()
        {
            // Creates the instance on the first call; later calls return the same object.
            if (_this == null)
            {
                _this = new MouseEventQueueHelper();
            }
            return _this;
        }

        public void EnqueueMouseEvent(PenMouseEvent mouseEvent)
        {
            // Locks the same queue object the worker holds while it reads and dequeues, so adds
            // never interleave with that work.
            lock (this.mouseEventQueue)
            {
                this.mouseEventQueue.Enqueue(mouseEvent);
            }
        }

        /// <summary>
        /// Pause flag set through SetCanvasSavingState; while it is set the worker counts ticks
        /// that find events waiting instead of replaying them.
        /// </summary>
        private bool IsCanvasSaving = false;
        private int waitCanvasSavingCount = 0;
        /// <summary>
        /// With the 20 ms sleep per tick, 30 counted ticks means a pause of roughly 0.6 s or more
        /// before the worker clears the flag itself.
        /// </summary>
        private const int MaxWaitCanvasSavingCount = 30;

        private bool IsCanvasPushRendering = false;
        private int waitCanvasRenderingCount = 0;
        private const int MaxWaitCanvasRenderingCount = 30;
        public void SetCanvasSavingState(bool isCanvasSaving)
        {
            // Setting true restarts the 30-tick allowance; setting false leaves the counter
            // untouched until a later true resets it.
            this.IsCanvasSaving = isCanvasSaving;
            if (isCanvasSaving)
            {
                this.waitCanvasSavingCount = 0;
            }
        }

        public void SetCanvasPushRendering(bool isRendering)
        {
            // Same pattern as the saving flag: true restarts the 30-tick allowance.
            this.IsCanvasPushRendering = isRendering;

            if (isRendering)
            {
                waitCanvasRenderingCount = 0;
            }
        }

        private Thread mouseEventThread;
        private bool hasMouseEventThreadStop = false;
        public void StartMouseEventThread()
        {
            // Stopping any earlier worker first keeps a single consumer on the queue.
            if (this.mouseEventThread != null)
            {
                this.StopMouseEventThread();
            }

            // Only the saving flag and its counter are reset here; the rendering flag keeps its
            // current value.
            this.IsCanvasSaving = false;
            this.waitCanvasSavingCount = 0;
            this.hasMouseEventThreadStop = false;
            this.mouseEventThread = new Thread(MouseEventThreadInvoker);
            this.mouseEventThread.Priority = ThreadPriority.Highest;
            this.mouseEventThread.Start();
        }

        private void MouseEventThreadInvoker()
        {
            while (!hasMouseEventThreadStop)
            {
                try
                {
                    // Each pass sleeps 20 ms, then handles at most one event or one merged group
                    // of moves.
                    Thread.Sleep(20);
                    // Rechecked after the sleep so a stop requested meanwhile does not replay
                    // another event.
                    if (hasMouseEventThreadStop)
                    {
                        break;
                    }

                    lock (this.mouseEventQueue)
                    {
                    if (this.mouseEventQueue.Count > 0)
                    {
                        // While saving is flagged, the tick is only counted and continue returns
                        // to the sleep without dequeuing. On the 30th counted tick the flag clears
                        // and processing carries on in that same tick.
                        if (IsCanvasSaving)
                        {
                            waitCanvasSavingCount++;
                            if (waitCanvasSavingCount >= MaxWaitCanvasSavingCount)
                            {
                                IsCanvasSaving = false;
                                waitCanvasSavingCount = 0;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        // Checked after the saving gate, so the two pauses can run back to back
                        // before anything is replayed.
                        if (IsCanvasPushRendering)
                        {
                            waitCanvasRenderingCount++;
                            if (waitCanvasRenderingCount >= MaxWaitCanvasRenderingCount)
                            {
                                IsCanvasPushRendering = false;
                                waitCanvasRenderingCount = 0;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        // Backlog size taken before the dequeue; it decides below whether moves
                        // are replayed one by one.
                        int eventQueueCount = mouseEventQueue.Count;
                        PenMouseEvent ev = this.mouseEventQueue.Dequeue();
                        // Null entries are removed from the queue and dropped.
                        if (ev != null)
                        {
                            if (ev.EventType == MouseEventType.MouseDown)
                            {
                                MouseEventQueueHelper.MouseLeftDown(ev.X, ev.Y, ev.Flag);
                            }
                            else if (ev.EventType == MouseEventType.MouseUp)
                            {
                                MouseEventQueueHelper.MouseLeftUp(ev.X, ev.Y, ev.Flag);
                            }
                            else if (ev.EventType == MouseEventType.MouseMove)
                            {
                                // With 20 or fewer events waiting, each move is replayed exactly;
                                // above that the backlog is thinned.
                                if (eventQueueCount <= 20)
                                {
                                    MouseEventQueueHelper.MouseMove(ev.X, ev.Y, ev.Flag);
                                }
                                else
                                {
                                    // A move with Preasure up to 30 absorbs the light moves right
                                    // behind it: each is dequeued and replaces ev, so only the
                                    // last position survives. For pressures 10, 10, 10, 50 in a
                                    // row, ev ends as the 50 event. A press or release at the head
                                    // stops the loop and stays queued in order.
                                    if (ev.Preasure <= 30)
                                    {
                                        int eventContinueCount = 0;
                                        //删除后面连续的轻触事件，合并点相近的touch
                                        while (this.mouseEventQueue.Count > 0)
                                        {
                                            PenMouseEvent peekMouseEvent = this.mouseEventQueue.Peek();
                                            if (peekMouseEvent.EventType == MouseEventType.MouseMove)
                                            {
                                                if (peekMouseEvent.Preasure <= 30)
                                                {
                                                    ev = this.mouseEventQueue.Dequeue();
                                                    eventContinueCount++;
                                                }
                                                else
                                                {
                                                    ev = this.mouseEventQueue.Dequeue();
                                                    //这是有压力的事件，不在进行合并处理了。
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // If the next queued event is also a move, it is consumed too
                                    // and the pointer goes to the integer midpoint with ev's Flag:
                                    // (100,200) and (110,205) give (105,202).
                                    PenMouseEvent nextMouseEvent = null;
                                    if (this.mouseEventQueue.Count > 0)
                                    {
                                        nextMouseEvent = this.mouseEventQueue.Peek();
                                    }
                                    if (nextMouseEvent != null && nextMouseEvent.EventType == MouseEventType.MouseMove)
                                    {
                                        nextMouseEvent = this.mouseEventQueue.Dequeue();
                                        int x = (ev.X + nextMouseEvent.X) / 2;
                                        int y = (ev.Y + nextMouseEvent.Y) / 2;
                                        MouseEventQueueHelper.MouseMove(x, y, ev.Flag);
                                    }
                                    else
                                    {
                                        MouseEventQueueHelper.MouseMove(ev.X, ev.Y, ev.Flag);
                                    }
                                }
                            }
                        }
                    }
                    }

                }
                catch (Exception ex)
                {
                    // When the stop flag is set, as StopMouseEventThread does before aborting, the
                    // exception ends the loop; otherwise it is logged and the loop keeps running.
                    if (hasMouseEventThreadStop)
                    {
                        break;
                    }
                    this.logger.Error("鼠标事件处理错误:" + ex.Message, ex);
                }
            }

        }

        public void StopMouseEventThread()
        {
            // The flag is set before Abort so the worker's catch block exits the loop instead of
            // logging; the 100 ms sleep follows before the reference is cleared.
            this.hasMouseEventThreadStop = true;
            if (this.mouseEventThread != null)
            {
                mouseEventThread.Abort();
                Thread.Sleep(100);
            }
            this.mouseEventThread = null;
        }

        /// <summary>
        /// Reports how many events are still waiting for the worker.
        /// </summary>
        public int GetQueueCount()
        {
            if (this.mouseEventQueue == null)
            {
                return 0;
            }
            else
            {
                return this.mouseEventQueue.Count;
            }
        }
    }
}

/*
 * Declares entry points into Wacom.dll: reading feature points from a picture file, setting up a
 * mapping from two equal-length point arrays, converting a point, sending mouse events, and
 * registering pen-input and recognition callbacks.
 */
using System;
using System.Runtime.InteropServices;
namespace HyPenAssis.Helper
{
    // 签名板API调用
    class WacomApi
    {
        /// <summary>
        /// The array is marshalled In and Out, so native code can fill the caller's features
        /// buffer.
        /// </summary>
        [DllImport("Wacom.dll")]
        public static extern int GetFeaturePoints(string picfile, [In, Out, MarshalAs(UnmanagedType.LPArray)] POINT[] features, int count);

        [DllImport("Wacom.dll")]
        public static extern bool InitializeEx(POINT[] pts1, POINT[] pts2, int count);

        /// <summary>
        /// The point is passed by reference, so the converted value can come back in the same
        /// variable.
        /// </summary>
        [DllImport("Wacom.dll")]
        public static extern void GetDestionPoint(ref POINT pt);

        [DllImport("Wacom.dll")]
        public static extern uint SendMouseEvent(POINT pt, int button);

        /// <summary>
        /// The caller must keep its own reference to the callback delegate, or the garbage
        /// collector can reclaim it while native code still calls it.
        /// </summary>
        [DllImport("Wacom.dll")]
        public static extern void InitWinTab(IntPtr hWnd, TStyleCallBack CallBack);

        [DllImport("Wacom.dll")]
        public static extern void InitDigitNote(IntPtr hWnd, TStyleCallBack CallBack);

        [DllImport("Wacom.dll")]
        public static extern bool StartRecoginze(TRecoginzeCallBack recoginzeCallBack);

        [DllImport("Wacom.dll")]
        public static extern bool StartDecideRecoginze(TRecoginzeCallBack recoginzeCallBack);

        [DllImport("Wacom.dll")]
        public static extern bool StartChoiceRecoginze(TRecoginzeCallBack recoginzeCallBack);

        [DllImport("Wacom.dll")]
        public static extern void FinishRecoginze();
    }

    // 坐标点
    public struct POINT
    {
        /// <summary>
        /// Field order x then y sets the sequential layout used when marshalling.
        /// </summary>
        public int x;
        public int y;
    }

    // 签名板状态回调函数
    public delegate void TStyleCallBack(Int32 x, Int32 y, Int32 preasure);
    // 识别回调函数
    public delegate void TRecoginzeCallBack(IntPtr lpSentence, int count);
}

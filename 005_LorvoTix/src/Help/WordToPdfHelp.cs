/*
 * Converts a Word document to PDF by driving Word through COM, with a watchdog timer that kills
 * Word if the conversion hangs. ConvertWordToPDF picks a cache path under the app temp folder and
 * either reuses an existing PDF or calls OpenWordAndConvert. That method snapshots running Word
 * process ids, starts the timer, opens the document, saves it as PDF and quits Word. If the timer
 * fires first, KillWordApp kills only the Word processes missing from the snapshot and sets
 * IsExitByKill. Each call overwrites the snapshot, timer and wordApp fields, so overlapping calls
 * on one instance would interfere.
 */
using log4net;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace LorvoTix.Help
{
    /// <summary>
    /// word 转换PDF
    /// </summary>
    public class WordToPdfHelp
    {
        ILog logger = LogManager.GetLogger("WordToPdfHelp");

        private Microsoft.Office.Interop.Word.Application wordApp;

        /// <summary>
        /// Ids of Word processes already running before the current conversion; KillWordApp leaves
        /// these alone.
        /// </summary>
        private HashSet<int> existingWordPids = new HashSet<int>();


        /// <summary>
        /// True when the watchdog killed Word; reset to false each time a conversion starts the
        /// timer.
        /// </summary>
        public bool IsExitByKill { get; set; }


        public WordToPdfHelp()
        {


        }




        /// <summary>
        /// Returns the PDF path, or null when conversion fails; with isNew false an existing cached
        /// PDF is returned without converting again.
        /// </summary>
        public string ConvertWordToPDF(string wordPath, bool isNew)
        {
           
            if (!Directory.Exists(App.TEMP_PATH))
            {
                Directory.CreateDirectory(App.TEMP_PATH);
            }

            // 同名文档按完整路径分目录存放，文件名保持不变
            var pdfDir = Path.Combine(App.TEMP_PATH, jaltatro.Common.Md5.MD5.GetMd5String(Path.GetFullPath(wordPath).ToLowerInvariant()).Substring(0, 8));
            // Lowercasing the full path maps different letter cases of one file to the same
            // folder; only the first 8 characters of the MD5 string name the folder.
            Directory.CreateDirectory(pdfDir);
            var pdfPath = $"{pdfDir}{Path.DirectorySeparatorChar}{Path.GetFileNameWithoutExtension(wordPath)}.pdf";

            if (File.Exists(pdfPath))
            {
                if (!isNew)
                    return pdfPath;

                try
                {
                    // If deletion fails, the error is only logged and conversion still goes ahead,
                    // leaving SaveAs to write over the old file.
                    File.Delete(pdfPath);
                }
                catch (Exception ex)
                {
                    logger.Error("ConvertWordToPDF 删除已存在文件失败：" + ex.Message , ex);
                }
            }

            var res = OpenWordAndConvert(wordPath, pdfPath);

            return res;
        }

        string OpenWordAndConvert(string wordPath, string pdfFilename)
        {

            try
            {

                // The snapshot is taken before Word is created, so the watchdog can tell the new
                // instance apart from Word processes the user already had open.
                existingWordPids = new HashSet<int>(System.Diagnostics.Process.GetProcesses()
                    .Where(p => p.ProcessName.ToLower().Equals("winword")).Select(p => p.Id));

                //开启检查WordAppTimer计时器
                StartCheckWordTimer();

                Type word_appType = Type.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046"));
                wordApp = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(word_appType);
                Microsoft.Office.Interop.Word.Documents docs = wordApp.Documents;
                Object paramSourceDocPath = wordPath;
                Object paramMissing = Type.Missing;
                docs.Open(ref paramSourceDocPath, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing,
                    ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing,
                    ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing);
                wordApp.Application.Visible = false;
                wordApp.WindowState = WdWindowState.wdWindowStateMinimize;
                // The document just opened is taken to be the active one.
                var doc = wordApp.ActiveDocument;

                object filepath = pdfFilename;
                object fileformat = WdSaveFormat.wdFormatPDF;

                ((Microsoft.Office.Interop.Word._Document)doc).SaveAs(ref filepath, ref fileformat,
                    ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing,
                    ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing,
                    ref paramMissing, ref paramMissing, ref paramMissing, ref paramMissing);

                // The PDF is already written, so the source document is closed without saving any
                // changes.
                object SaveChanges = false;

                ((Microsoft.Office.Interop.Word._Document)doc).Close(ref SaveChanges, ref paramMissing, ref paramMissing);

                ((Microsoft.Office.Interop.Word._Application)wordApp).Quit(ref paramMissing, ref paramMissing, ref paramMissing);

                // The timer is stopped only after Quit, so a hang in Close or Quit is still
                // covered.
                StopCheckWordTimer();

                return pdfFilename;
            }
            catch (Exception ex)
            {
                logger.Error("ConvertWordToPDF Error:" + ex.Message, ex);

                StopCheckWordTimer();

                try
                {
                   // wordApp is null here if KillWordApp already ran, which skips Quit on a killed
                   // process.
                   var wa = (Microsoft.Office.Interop.Word._Application) wordApp;
                    if (wa != null)
                    {
                        object missing = Type.Missing;
                        wa.Quit(ref missing, ref missing, ref missing);
                    }

                }
                catch (Exception ex2)
                {
                    logger.Error("退出WordApp错误:" + ex2.Message, ex2);
                }

                return null;
            }


        }



        /// <summary>
        /// Returns true even when no matching process is found; returns false only if listing or
        /// killing throws, for example when a process exits between listing and Kill.
        /// </summary>
        private bool KillWordApp()
        {
            try
            {
                //根据进程名称杀掉相应的exe进程
                Process[] processes = System.Diagnostics.Process.GetProcesses();
                System.Collections.Generic.IEnumerable<Process> enumerable =
                    processes.Where(p => p.ProcessName.ToLower().Equals("winword") && !existingWordPids.Contains(p.Id));
                int num = enumerable.Count();
                if (num >= 1)
                {
                    foreach (Process current in enumerable)
                    {
                        current.Kill();    
                    }
                    IsExitByKill = true;
                    wordApp = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("CloseWord Error:" + ex.Message, ex);
                return false;
            }          
        }


        System.Threading.Timer checkWordAppTimer;

        private void StartCheckWordTimer()
        {
            StopCheckWordTimer();


            IsExitByKill = false;
            // First fires after 25,000 ms (25 s), then every 3,600,000 ms (1 h) until stopped. The
            // callback runs on a thread-pool thread while the conversion thread is still blocked
            // in its COM call.
            checkWordAppTimer = new System.Threading.Timer(CheckWordAppTimerInvoker, null,25000,60*60* 1000);
        }


        private void StopCheckWordTimer()
        {
            if (checkWordAppTimer != null)
            {
                // Nulling the field makes later StopCheckWordTimer calls do nothing.
                checkWordAppTimer.Dispose();
                checkWordAppTimer = null;
            }
        }


        void CheckWordAppTimerInvoker(object obj)
        {
            logger.Info("长时间Word未为结束，强制关闭");
            var res = KillWordApp();

            logger.Info(string.Format("长时间Word未为结束，强制关闭, res={0}", res));
        }
    }
}

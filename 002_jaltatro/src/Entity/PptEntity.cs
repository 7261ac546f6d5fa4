/*
 * Describes an open PPT file by path, name and update time, and ties it to a PPTview. It holds one
 * PptPageEntity per page, each paired with its CustomCanvas.
 */
using ElreVio;
using System;
using System.Collections.Generic;
using GarvoRo;

namespace jaltatro.Entity
{
    public class PptEntity
    {
        /// <summary>
        /// 文件地址
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }

        public string FileUpdateTime { get; set; }
        public PPTview PPTview { get; set; }
        /// <summary>
        /// Starts at IntPtr.Zero, so a zero value means no current page has been set yet.
        /// </summary>
        public IntPtr CurrPageId { get; set; } = IntPtr.Zero;
        public List<PptPageEntity> PptPageEntities { get; set; } = new List<PptPageEntity>();
    }
}

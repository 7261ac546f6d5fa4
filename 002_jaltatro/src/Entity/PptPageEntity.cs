/*
 * Pairs one PPT page id with the CustomCanvas drawn for it.
 */
using System;
using GarvoRo;

namespace jaltatro.Entity
{
    public class PptPageEntity
    {
        public IntPtr PageId { get; set; }
        public CustomCanvas CustomCanvas { get; set; }
    }
}

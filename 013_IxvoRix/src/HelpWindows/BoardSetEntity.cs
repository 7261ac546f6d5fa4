/*
 * Groups board layout settings: image size and position, the sign view area and size, a mode, and
 * paired tablet and screen point lists that start empty, not null.
 */
using HyPenAssis;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace IxvoRix.HelpWindows
{
    public class BoardSetEntity
    {
        public int imgWidth;
        public int imgHeight;
        public int imgTop;
        public int imgLeft;
        public double SignViewAreaTop;
        public double SignViewAreaBottom;
        public double SignSize;
        public List<HyPenAssis.Helper.POINT> tabletPts = new List<HyPenAssis.Helper.POINT>();
        public List<HyPenAssis.Helper.POINT> screenPts = new List<HyPenAssis.Helper.POINT>();
        public float handX;
        public float handY;
        public string mode { get; set; }
    }
}

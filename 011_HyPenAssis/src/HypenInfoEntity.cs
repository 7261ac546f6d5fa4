/*
 * Data holder with MacAddr and DeviceName strings, two WPF Visibility values and an IsSelect flag.
 */
using System.Windows;

namespace HyPenAssis
{
    public class HypenInfoEntity
    {
        public string MacAddr { get; set; }
        public string DeviceName { get; set; }
        public Visibility IsConnectVisi { get; set; }
        public Visibility IsConnectVisi1 { get; set; }
        public bool IsSelect { get; set; }
    }
}

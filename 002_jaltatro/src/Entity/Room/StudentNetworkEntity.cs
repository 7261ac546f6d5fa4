/*
 * Network and load report for a student client: device type, user name, operating system and
 * nullable usage and traffic figures.
 */
namespace jaltatro.Entity.Room
{
    public class StudentNetworkEntity
    {
        /// <summary>
        /// Starts at 11 while every other member starts empty.
        /// </summary>
        public int deviceType { get; set; } = 11;
        public string userName { get; set; }
        public string operatingSystem { get; set; }
        /// <summary>
        /// The figures are nullable, so a metric can stay null instead of reading as 0.
        /// </summary>
        public float? CPUUsage { get; set; }
        public float? memoryUsage { get; set; }
        public float? packetLossRate { get; set; }
        public float? delay { get; set; }
        public float? uploadTraffic { get; set; }

        public float? downloadTraffic { get; set; }

    }
}

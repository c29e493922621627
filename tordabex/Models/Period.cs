/*
 * Named period lengths; Day is 24 × 60, which fits counting in minutes.
 */
namespace tordabex.Models
{
    public class Period
    {
        public const int MonitoringDefault = 5;
        public const int MonitoringFast = 1;

        public const int Slow = 60;
        public const int Day = 1440;
    }
}

/*
 * Plain data holder for hour and minute bounds plus month, week and day; no logic or validation.
 */
namespace Mitano.Model
{
    public class TimeZonePeriod 
    {
        public int fromHH{ get; set; }
        public int fromMM{ get; set; }
        public int toHH{ get; set; }
        public int toMM{ get; set; }
        public int month{ get; set; }
        public int week{ get; set; }
        public int day{ get; set; }
    }
}

/*
 * Describes a weekly schedule as an Id and a list of day entries, each with a start and an end
 * kept as strings.
 */
using System.Collections.Generic;

namespace BRARETIA.TeltonikaSMSAlarmConnector.Objects
{
    public class Schedule
    {
        public string Day { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
    }

    public class WeeklySchedule
    {
        public string Id { get; set; }
        public List<Schedule> Schedule { get; set; } 

        public WeeklySchedule()
        {
            Schedule = new List<Schedule>();
        }
    }
}

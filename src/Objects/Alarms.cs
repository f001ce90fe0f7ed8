/*
 * Holds the connector's in-memory record of alarms. Each Alarm mirrors one alarm event, plus the
 * short AcknowledgeId that users reply with and a flag for whether its SMS went out. Alarms
 * collects them with the next acknowledge number to hand out.
 */
using Ews.Common;
using System;
using System.Collections.Generic;

namespace BRARETIA.TeltonikaSMSAlarmConnector.Objects
{
    public class Alarm
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public EwsAlarmStateEnum State { get; set; }
        public string SourceName { get; set; }
        public string SourceId { get; set; }
        public EwsAlarmAcknowledgeableEnum Acknowledgeable { get; set; }
        public string Message { get; set; }
        public DateTime TransitionTime { get; set; }
        public DateTime OccurrenceTime { get; set; }
        public int AcknowledgeId { get; set; }
        public int Priority { get; set; }
        public bool MessageSent { get; set; }
    }
    public class Alarms
    {
        public List<Alarm> AlarmsJson { get; set; }
        /// <summary>
        /// SmsProcessor treats 0 and -1 as meaning that no id has been handed out yet.
        /// </summary>
        public int NextFreeId { get; set; }

        public Alarms()
        {
            AlarmsJson = new List<Alarm>();
        }
    }
}

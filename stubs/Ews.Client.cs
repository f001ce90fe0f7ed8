// Stand-in for the host SDK's EWS client side (Ews.Common, Ews.Client, Mongoose.Process.Ews):
// reads alarms from, and acknowledges them at, the EcoStruxure stand-in in standins.py, JSON over HTTP.
using Ews.Common;
using Mongoose.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace Ews.Common
{
    public enum EwsAlarmStateEnum
    {
        Active,
        Reset,
        Normal,
        Acknowledged
    }

    public enum EwsAlarmAcknowledgeableEnum
    {
        Required,
        Optional,
        NotRequired
    }

    public enum EwsValueTypeEnum
    {
        String
    }

    public enum EwsValueWriteableEnum
    {
        ReadWrite
    }

    public enum EwsValueForceableEnum
    {
        NotForceable
    }

    public enum EwsValueStateEnum
    {
        Ok
    }
}

namespace Ews.Client
{
    public class EwsConnection
    {
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class AcknowledgeAlarmEventsResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class AcknowledgeAlarmEventsResponse
    {
        public List<AcknowledgeAlarmEventsResult> AcknowledgeAlarmEventsResults { get; set; }
    }

    public interface IManagedEwsClient
    {
        string GetWebServiceInformation(EwsConnection connection);
        AcknowledgeAlarmEventsResponse AcknowledgeAlarmEvents(EwsConnection connection, string[] alarmIds);
    }

    public class ManagedEwsClient : IManagedEwsClient
    {
        public string GetWebServiceInformation(EwsConnection connection)
        {
            using (var web = new WebClient())
            {
                return web.DownloadString(connection.Address + "/info");
            }
        }

        public AcknowledgeAlarmEventsResponse AcknowledgeAlarmEvents(EwsConnection connection, string[] alarmIds)
        {
            using (var web = new WebClient())
            {
                return new JavaScriptSerializer().Deserialize<AcknowledgeAlarmEventsResponse>(web.UploadString(connection.Address + "/acknowledge", alarmIds.ToJSON()));
            }
        }
    }
}

namespace Mongoose.Process.Ews
{
    public class AlarmResultItem
    {
        public string Id { get; set; }
        public string SourceId { get; set; }
        public EwsAlarmStateEnum State { get; set; }
        public EwsAlarmAcknowledgeableEnum Acknowledgeable { get; set; }
        public string Message { get; set; }
        public int Priority { get; set; }
        public DateTime Occurrence { get; set; }
        public DateTime Transition { get; set; }
    }

    public class AlarmItemReader
    {
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int PriorityFrom { get; set; }
        public int PriorityTo { get; set; }
        public List<AlarmResultItem> DataRead { get; private set; }

        public AlarmItemReader ReadData()
        {
            using (var web = new WebClient())
            {
                DataRead = new JavaScriptSerializer().Deserialize<List<AlarmResultItem>>(web.DownloadString(Address + "/alarms"))
                    .Where(alarm => alarm.Priority >= PriorityFrom && alarm.Priority <= PriorityTo).ToList();
            }
            return this;
        }
    }
}

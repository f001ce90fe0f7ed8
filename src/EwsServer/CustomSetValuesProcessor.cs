/*
 * Handles each value that a building system writes to the connector's EWS server. The base class
 * stores the value first. Then the global phone number and the global priority bounds are mirrored
 * into the saved staff list.
 */
using BRARETIA.TeltonikaSMSAlarmConnector.Objects;
using Ews.Server.Contract.Processor;
using SxL.Common;

namespace BRARETIA.TeltonikaSMSAlarmConnector.EwsServer
{
    public class CustomSetValuesProcessor : SetValuesProcessor
    {
        public override void SetValue(string alternateId, string value)
        {
            base.SetValue(alternateId, value);

            //Copy the point into the saved staff list, so the connector's next round uses it
            var processor = new SmsProcessor();
            // The saved list is read afresh on each call, so several values written in one request
            // build on one another's saves.
            PersonnelModel personnel = processor.GetUserInfo() ?? new PersonnelModel();
            if (alternateId == "SMSTeltonika/GlobalNumber")
            {
                personnel.GlobalPhoneNumber = value;
            }
            else if (alternateId == "SMSTeltonika/PriorityFrom")
            {
                personnel.GlobalPriorityFrom = int.Parse(value);
            }
            else if (alternateId == "SMSTeltonika/PriorityTo")
            {
                personnel.GlobalPriorityTo = int.Parse(value);
            }
            processor.SaveUserInfo(personnel);
            Logger.LogInfo(LogCategory.Processor, "EWS value " + alternateId + " set to " + value + " in the staff list");
        }
    }
}

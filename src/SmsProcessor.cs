/*
 * Runs the SMS alarm connector as a long-running process. It ensures the local EWS server is
 * running and holds a container with three writable settings, then reads active alarms from a
 * remote EWS endpoint and texts unsent ones through an SMS gateway. Each loop pass reloads
 * recipient settings into the shared static Personnel, merges freshly read alarms into one
 * in-memory list via ConvertAlarmsToJsonObjects, and sends those not yet sent. After a five-second
 * wait it drains incoming SMS through MessageReceiveHandler, which can acknowledge alarms on the
 * endpoint, mute or stop a user, or resend active alarms.
 */
using Ews.Client;
using Ews.Common;
using BRARETIA.TeltonikaSMSAlarmConnector.Objects;
using Mongoose.Ews.Server.Data;
using Mongoose.Process.Ews;
using SxL.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Mongoose.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

using Mongoose.Common.Attributes;
using Mongoose.Common.Data;
using Nancy.Json;
using Mongoose.Process;

namespace BRARETIA.TeltonikaSMSAlarmConnector
{
    /// <summary>
    /// The EWS server connection is inherited from SMSProcessorBase and is built by CreateEwsServer
    /// below when no existing server is found.
    /// </summary>
    public class SmsProcessor : SMSProcessorBase, ILongRunningProcess
    {
        //*************************************************************************************//
        //                     Below are Properties used within the connector                  //
        //*************************************************************************************//
        ///Connector Specific
        [Required, DefaultValue("admin"),MinLength(1), Tooltip("Enter the user name credential for which the connector will use to connect too EcoStruxure")]
        public string EcoUserName { get; set; }
        [Required, MinLength(1), EncryptedString, Tooltip("Enter the password credential for which the connector will use to connect too EcoStruxure")]
        public string EcoPassword { get; set; }
        [Required, DefaultValue("http://localhost/EcoStruxure/DataExchange"), Tooltip("Provide the EWS Endpoint for the EcoStruxure alarms")]
        public string EndpointAddress { get; set; }

        [Required, DefaultValue("192.168.1.234"), Tooltip("IP address of Teltonika device")]
        public string SmsGatewayAddress { get; set; }
        [Required, DefaultValue("admin"), MinLength(1), Tooltip("Enter the user name credential for which the connector will use to connect with the SMS Gateway")]
        public string SmsGatewayUserName { get; set; }
        [Required, MinLength(1), EncryptedString, Tooltip("Enter the password credential for which the connector will use to connect with the SMS Gateway")]
        public string SmsGatewayPassword { get; set; }
        /// <summary>
        /// Static, so it is shared by every instance. Execute_Subclass replaces it from stored JSON
        /// at the start of each pass, and the message commands mutate and save it in between.
        /// </summary>
        public static PersonnelModel Personnel = new PersonnelModel();

        /// <summary>
        /// Returns a cannot-connect prompt when no adapter can be obtained, and rethrows startup
        /// failures after printing them. Otherwise it loops until cancellation and then returns an
        /// empty prompt list.
        /// </summary>
        protected override IEnumerable<Prompt> Execute_Subclass()
        {
            try
            {
                if (!IsConnected)
                {
                    return new List<Prompt> { CreateCannotConnectPrompt() };
                }

                // Starts the hosted EWS server if it is stopped; an exception here is printed and
                // rethrown, which ends the run.
                if (!DataAdapter.Server.IsRunning)
                {
                    DataAdapter.StartServer();
                }                
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error with end point : {0}", ex);
                throw;
            }
           
            // The container and its three value items are created only when no container with this
            // alternate id exists, so later runs reuse the existing items and their values.
            var response = DataAdapter.ContainerItems.FirstOrDefault(x => x.AlternateId == "SMSTeltonika");
            if (response == null)
            {
                response = DataAdapter.AddContainerItem("SMSTeltonika", "SMSTeltonika", "SMSTeltonika");
                
                // Each item's id is the container's alternate id plus a suffix such as
                // /GlobalNumber, and each item starts as an empty read-write string.
                DataAdapter.AddValueItem(response.AlternateId + "/GlobalNumber", "GlobalSMSNumber", "GlobalNumber", EwsValueTypeEnum.String, EwsValueWriteableEnum.ReadWrite, EwsValueForceableEnum.NotForceable, EwsValueStateEnum.Ok, "", response);
                DataAdapter.AddValueItem(response.AlternateId + "/PriorityFrom", "PriorityFrom", "PriorityFrom", EwsValueTypeEnum.String, EwsValueWriteableEnum.ReadWrite, EwsValueForceableEnum.NotForceable, EwsValueStateEnum.Ok, "", response);
                DataAdapter.AddValueItem(response.AlternateId + "/PriorityTo", "PriorityTo", "PriorityTo", EwsValueTypeEnum.String, EwsValueWriteableEnum.ReadWrite, EwsValueForceableEnum.NotForceable, EwsValueStateEnum.Ok, "", response);
            }

            // This one list holds the tracked alarms for the whole run. Entries are added and
            // updated but never removed in this method, so acknowledge ids stay unique for the
            // run.
            var Alarms = new Objects.Alarms();

            //*******************************Login to EWS instance***************************//
            var client = MongooseObjectFactory.Current.GetInstance<IManagedEwsClient>();
            var EwsEndpoint = new EwsConnection()
            {
                Address = EndpointAddress,
                UserName = EcoUserName,
                Password = EcoPassword,
            };
            // Called once before the loop; the same client and endpoint are later passed to
            // MessageReceiveHandler for acknowledgements.
            client.GetWebServiceInformation(EwsEndpoint);

            // Reads alarms of priority 1 to 1000 from the endpoint, and the same reader is reused
            // on every pass.
            var alarmsReader = new AlarmItemReader()
            {
                Address = EndpointAddress,
                PriorityFrom = 1,
                PriorityTo = 1000,
                UserName = EcoUserName,
                Password = EcoPassword,
            };

                //*******************Read the alarms active and check for new alarms one time *********//
            var alarms = HelperMethods.ReadEwsAlarmsActive(alarmsReader);
            //Convert these alarms and add them marked as already sent
            Objects.Alarms startupAlarms = ConvertAlarmsToJsonObjects(alarms, Alarms, true);


            // Alarms already active at startup are stored with MessageSent true. They are tracked
            // and can be acknowledged by id, but they are not texted; only alarms first seen or
            // changed later are sent.
            Alarms.AlarmsJson.AddRange(startupAlarms.AlarmsJson);

            //******************************Start Timed Loop for the connector**************//
            while (!IsCancellationRequested)
            {
                // Reloads recipient settings each pass so saved changes take effect. When nothing
                // is stored, a default model with no users and a global range of 0 to 1000 is
                // used.
                Personnel = GetUserInfo() ?? new PersonnelModel();

                try
                {
                    var latestAlarms = HelperMethods.ReadEwsAlarmsActive(alarmsReader);
                    // Updates already-tracked alarms in place and returns only the ones not seen
                    // before, which are appended here.
                    Objects.Alarms newAlarms = ConvertAlarmsToJsonObjects(latestAlarms, Alarms, false);
                    Alarms.AlarmsJson.AddRange(newAlarms.AlarmsJson);

                    foreach (var item in Alarms.AlarmsJson)
                    {
                        // ConvertAlarmsToJsonObjects clears MessageSent when an alarm's state
                        // changes, so this loop both sends new alarms and resends transitions such
                        // as Active to Normal.
                        if (!item.MessageSent)
                        {
                            List<string> mobilesToSend = HelperMethods.GetActiveUsers(Personnel, item.Priority);

                            // The global number is added when it is set and the priority lies in
                            // the inclusive global range. For example, with a range of 0 to 1000,
                            // a priority 500 alarm also goes to it.
                            if (!string.IsNullOrEmpty(Personnel.GlobalPhoneNumber) && item.Priority >= Personnel.GlobalPriorityFrom && item.Priority <= Personnel.GlobalPriorityTo)
                            {
                                mobilesToSend.Add(Personnel.GlobalPhoneNumber);
                            }
                            Logger.LogDebug(LogCategory.Processor, "Alarm to sms send: " + item.Message);

                            // With no recipients, the alarm counts as sent and is not retried
                            // later. Otherwise it is marked sent if any number succeeds. The call
                            // stands left of ||, so every number is still texted after one
                            // succeeds. For example, a failure followed by a success yields true,
                            // while all failures leave the alarm unsent for retry on the next
                            // pass.
                            bool sent = mobilesToSend.Count == 0;
                            foreach (var mobile in mobilesToSend)
                            {
                                sent = AlarmSendHandler(item, mobile) || sent;
                            }
                            item.MessageSent = sent;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure in reading or sending is logged and the pass moves on to message
                    // reading; alarms already marked sent keep that mark.
                    Logger.LogError(LogCategory.Processor, "Failed when trying to read Alarms and process them. ");
                    Logger.LogError(LogCategory.Processor, e.Message);
                }

                //**************************Start reading messages************************//

                NoBusyWait(5000);

                // Messages are read one at a time until the gateway returns one with a null Index.
                // An exception from reading or from a handler abandons the remaining messages
                // until the next pass.
                try
                {
                    var textMessage = new TextMessage();
                    do
                    {
                        textMessage = HelperMethods.ReadMessages(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword);
                        if (textMessage.Index != null)
                        {
                            MessageReceiveHandler(textMessage, Alarms, client, EwsEndpoint);

                        }
                    }
                    while (textMessage.Index != null);

                }
                catch (Exception e)
                {
                    Logger.LogError(LogCategory.Processor, "Failed when trying to read SMS, Mayabe unable to connect to gateway");
                    Logger.LogError(LogCategory.Processor, e);
                }

                // Refreshes the value source before the next pass's GetUserInfo and any
                // SaveUserInfo calls.
                ProcessorValueSource = MongooseObjectFactory.Current.GetInstance<IProcessorValueDataSource>();
                Personnel = GetUserInfo();
            }

            // Reached only after cancellation; the empty list means there are no prompts to
            // report.
            return new List<Prompt>();
        }

        /// <summary>
        /// Dispatches on the lower-cased text by the first keyword it contains, checked in the
        /// order ack, halt, stop, resume, all, yes. A text holding several keywords therefore takes
        /// only the earliest branch, and a text with none is ignored. Replies go back to the sender
        /// through the gateway.
        /// </summary>
        public void MessageReceiveHandler(TextMessage message, Objects.Alarms alarms, IManagedEwsClient client, EwsConnection endpoint)
        {
            string text = message.Text.ToLower();
            if (text.Contains("ack"))
            {
                //It contains the Id of the alarms so we will use that id to 
                //acknowledge the alarm
                
                string idText = text.Replace("ack", "").RemoveSpaces();
                // The number is what remains after removing ack and spaces; for example, Ack 12
                // gives 12. A failed parse leaves 0, which never matches because acknowledge ids
                // start at 1, so the sender gets the not-found reply.
                int ackId = 0;
                Int32.TryParse(idText, out ackId);
                var ack_Alarm = alarms.AlarmsJson.FirstOrDefault(x => x.AcknowledgeId == ackId);

                // Only the global number or a number listed for a user may acknowledge. The
                // comparison is exact, so the sender's format must match the stored one. An
                // unknown sender gets the same not-found reply as an unknown id.
                if (ack_Alarm != null && (message.Sender == Personnel.GlobalPhoneNumber || Personnel.UsersModel.Any(x => x.PhoneNumber == message.Sender)))
                {
                    string[] alarm_to_ack_ids = { ack_Alarm.Id };
                    // Acknowledges on the remote endpoint by the EWS alarm id, not the short
                    // acknowledge id; only the first result is checked because one id is sent.
                    var ackResult = client.AcknowledgeAlarmEvents(endpoint, alarm_to_ack_ids);
                    if (ackResult.AcknowledgeAlarmEventsResults.First().Success)
                    {
                        HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Alarm Acknowledged successfully", message.Sender.RemoveSpaces());
                        // The next alarm read compares against this state. If the endpoint then
                        // reports a different state, the entry is updated and texted again.
                        ack_Alarm.State = EwsAlarmStateEnum.Acknowledged;
                        Logger.LogInfo(LogCategory.Processor, "User :" + message.Sender + " acknowledged the alarm: " + ack_Alarm.Id);
                    }
                    else
                    {
                        HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Failed to Acknowledged Alarm", message.Sender.RemoveSpaces());
                        Logger.LogError(LogCategory.Processor, "User :" + message.Sender + " tried to acknowledge the alarm:" + ack_Alarm.Id + " , but acknowledgement failed due to:" + ackResult.AcknowledgeAlarmEventsResults.First().Message);
                    }
                }
                else
                {
                    HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Could not ackonowledge ID:" + idText + " ,Alarm not found", message.Sender.RemoveSpaces());
                    Logger.LogError(LogCategory.Processor, "User :" + message.Sender + " tried to acknowledge the alarm:" + idText + " , but acknowledgement failed as alarm not found");
                }
            }

            else if (text.Contains("halt"))
            {
                //Get the number of minutes to stop alarms
                string minutes = text.Replace("halt", "").RemoveSpaces();
                // Minutes may be fractional; for example, halt 30 mutes until now plus 30 minutes.
                // A non-numeric value throws, which ends this pass's message reading in the
                // caller's catch.
                double minutesToHalt = System.Convert.ToDouble(minutes);
                var date = DateTime.Now.AddMinutes(minutesToHalt);

                // Only the first user with the sender's exact number is muted and saved. A sender
                // not in the user list, including the global number, gets no reply, though the
                // request is still logged.
                foreach (var item in Personnel.UsersModel)
                {
                    if (item.PhoneNumber == message.Sender)
                    {
                        item.MuteUntil = date;
                        SaveUserInfo(Personnel);
                        HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Alarms Halted for " + minutesToHalt + " minutes to this number", message.Sender.RemoveSpaces());
                        break;
                    }
                }
                Logger.LogInfo(LogCategory.Processor, "User :" + message.Sender + " has requested to halt alarms for:" + minutes + " Minutes");
            }
            else if (text.Contains("stop"))
            {
                // Stops until the coming midnight; for example, a stop sent at 15:00 lasts about
                // nine hours.
                var date = DateTime.Today.AddDays(1);

                foreach (var item in Personnel.UsersModel)
                {
                    if (item.PhoneNumber == message.Sender)
                    {
                        item.StopUntil = date;
                        SaveUserInfo(Personnel);
                        HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Alarms stopped for this number, until " + date.ToString(), message.Sender.RemoveSpaces());
                        break;
                    }
                }
                Logger.LogInfo(LogCategory.Processor, "User :" + message.Sender + " Opted out of receieving alarms for today using the stop command");
            }
            else if (text.Contains("resume"))
            {
                foreach (var item in Personnel.UsersModel)
                {
                    if (item.PhoneNumber == message.Sender)
                    {
                        // Setting StopUntil to now ends a stop, while any MuteUntil set by halt is
                        // left unchanged.
                        item.StopUntil = DateTime.Now;
                        SaveUserInfo(Personnel);
                        HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Alarms will be resumed", message.Sender.RemoveSpaces());
                        break;
                    }
                }
                Logger.LogInfo(LogCategory.Processor, "User :" + message.Sender + " Opted back into receieving alarms using the Resume command");
            }

            else if (text.Contains("all"))
            {
                //return all alarms currenlty active
                var activeAlarms = alarms.AlarmsJson.FindAll(x => x.State == EwsAlarmStateEnum.Active);
                Logger.LogInfo(LogCategory.Processor, "User :" + message.Sender + "Requested to receive all current Active alarms, Total alarms:" + activeAlarms.Count);
                // More than five active alarms triggers a confirmation prompt instead of sending.
                // Five or fewer are sent at once through AlarmSendHandler, without changing
                // MessageSent.
                if (activeAlarms.Count > 5)
                {
                    if (HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "There are currently " + activeAlarms.Count + " Active alarms do you wish to receieve them all? please reply YES to Confirm.", message.Sender.RemoveSpaces()))
                    {
                        Logger.LogInfo(LogCategory.Processor, "User :" + message.Sender + "Informed there are currently:" + activeAlarms.Count + " Do they wish to receieve them all ? reply with yes to receieve");
                    }
                }
                else
                {
                    foreach (var item in activeAlarms)
                    {
                        AlarmSendHandler(item, message.Sender.RemoveSpaces());
                    }
                }
            }

            else if(text.ToLower().Contains("yes"))
            {
                // Sends every currently active tracked alarm to the sender, regardless of any
                // earlier prompt.
                var activeAlarms = alarms.AlarmsJson.FindAll(x => x.State == EwsAlarmStateEnum.Active);
                Logger.LogInfo(LogCategory.Processor, "User :" + message.Sender + "Confirmed yes to receiving all current Active alarms, Total alarms:" + activeAlarms.Count);
                foreach (var item in activeAlarms)
                {
                    AlarmSendHandler(item, message.Sender.RemoveSpaces());
                }
            }
        }

        /// <summary>
        /// Builds the text from the alarm's state and returns whether the gateway send reported
        /// success. Reset and Normal get their own wording, and Active adds the ack reply code only
        /// when acknowledgement is required or optional. Any other state, such as Acknowledged,
        /// sends nothing and returns false, so that alarm stays unsent in the main loop.
        /// </summary>
        public bool AlarmSendHandler(Objects.Alarm alarm, string Mobile)
        {
            var Sent = false;
            //Upon initial startup we have to send all alarms out regardless so we 
            //create a common method for sending all alarms out and then we will
            //check other factors like if alarm has been sent and if it's changed etc. 
            if (alarm.State == EwsAlarmStateEnum.Reset)
            {
                //if it's a reset alarm
                Sent = HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Alert Reset: " + alarm.Message + " ID:" + alarm.SourceId + "Time:" + alarm.TransitionTime, Mobile);
                Logger.LogInfo(LogCategory.Processor, "Reset Alarm: " + alarm.Message + ", Sent to:" + Mobile + " At:" + DateTime.Now);

            }
            else if (alarm.State == EwsAlarmStateEnum.Normal)
            {
                //if it's a normal alarm 
                Sent = HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Alert Normal: " + alarm.Message + " ID:" + alarm.SourceId + " Time:" + alarm.TransitionTime, Mobile);
                Logger.LogInfo(LogCategory.Processor, "Alarm Returned to normal: " + alarm.Message + ", Sent to:" + Mobile + " At:" + DateTime.Now);
            }
            else if (alarm.State == EwsAlarmStateEnum.Active)
            {
                //if it's a active alarm that can be acknowledged then send ack command to reply with
                if (alarm.Acknowledgeable == EwsAlarmAcknowledgeableEnum.Required || alarm.Acknowledgeable == EwsAlarmAcknowledgeableEnum.Optional)
                {
                    // The reply code is the short AcknowledgeId, so id 7 produces ack7, which
                    // MessageReceiveHandler parses back.
                    Sent = HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Alert: " + alarm.Message + " ID:" + alarm.SourceId + " ( To Acknowledge, reply with ack" + alarm.AcknowledgeId + " )Time:" + alarm.TransitionTime, Mobile);
                    Logger.LogInfo(LogCategory.Processor, "Alarm: " + alarm.Message + ", Sent to:" + Mobile + " At:" + DateTime.Now + " With Ability to Ack");
                }
                else
                {
                    Sent = HelperMethods.SendMessage(SmsGatewayAddress, SmsGatewayUserName, SmsGatewayPassword, "Alert: " + alarm.Message + " ID:" + alarm.SourceId + " ( No Acknowledgement for this alarm)" + "Time:" + alarm.TransitionTime, Mobile);
                    Logger.LogInfo(LogCategory.Processor, "Alarm: " + alarm.Message + ", Sent to:" + Mobile + " At:" + DateTime.Now);

                }
            }
            return Sent;
        }
       
        /// <summary>
        /// Merges a freshly read alarm list into currentAlarms, keyed by SourceId. It returns a new
        /// Alarms holding only alarms whose SourceId was not already tracked. New alarms get
        /// consecutive acknowledge ids starting from NextFreeId and take messageAlreadySent as
        /// their MessageSent value.
        /// </summary>
        public Objects.Alarms ConvertAlarmsToJsonObjects(List<AlarmResultItem> alarms, Objects.Alarms currentAlarms, bool messageAlreadySent)
        {
            var Alarms = new Objects.Alarms();

            int AckId = 1;
            // Zero and -1 both mean no id has been handed out yet, so numbering starts at 1. For
            // example, NextFreeId 4 with two new alarms gives ids 4 and 5 and leaves NextFreeId at
            // 6.
            if (currentAlarms.NextFreeId != -1 && currentAlarms.NextFreeId != 0)
            {
                AckId = currentAlarms.NextFreeId;
            }
            foreach (var alarm in alarms)
            {
                //Data exchange alarms has Data Exchange Alarms list and each has state id and other values. 
                
                var check_if_exists = currentAlarms.AlarmsJson.FirstOrDefault(x => x.SourceId == alarm.SourceId);
                if (check_if_exists != null)
                {
                    foreach (var current in currentAlarms.AlarmsJson)
                    {
                        if (current.SourceId == alarm.SourceId)
                        {
                            //if the state is the same as what we already have nothing to do
                            //if its different we need to assume the alarm has been updated and send it 
                            //alarms are unique by the source id. 
                            if (current.State != alarm.State)
                            {
                                current.State = alarm.State;
                                current.Id = alarm.Id;
                                current.OccurrenceTime = alarm.Occurrence;
                                current.Acknowledgeable = alarm.Acknowledgeable;
                                current.Message = alarm.Message;
                                current.TransitionTime = alarm.Transition;
                                current.SourceId = alarm.SourceId;
                                current.Priority = alarm.Priority;
                                current.MessageSent = false;
                            }
                            else
                            {
                                // With the same state and transition time, only the EWS id is
                                // refreshed. The same state with a different transition time
                                // leaves the entry untouched.
                                if (current.TransitionTime == alarm.Transition)
                                {
                                    current.Id = alarm.Id;
                                }
                            }
                        } 
                    }
                    continue;
                   
                }
                else
                {
                    var item = new Objects.Alarm();
                    item.State = alarm.State;
                    item.Id = alarm.Id;
                    item.OccurrenceTime = alarm.Occurrence;
                    item.Acknowledgeable = alarm.Acknowledgeable;
                    item.Message = alarm.Message;
                    item.TransitionTime = alarm.Transition;
                    item.SourceId = alarm.SourceId;
                    item.Priority = alarm.Priority;
                    item.MessageSent = messageAlreadySent;
                    item.AcknowledgeId = AckId;
                    AckId += 1;

                    Alarms.AlarmsJson.Add(item);
                }
            }
            // Written back even when nothing was added, so the next call continues from the same
            // number.
            currentAlarms.NextFreeId = AckId;
            return Alarms;
        }

        /// <summary>
        /// Reads the JSON stored under ProcessorValueKey, creating the value if it is absent.
        /// Returns null when the value is empty so the caller can fall back to defaults.
        /// </summary>
        public PersonnelModel GetUserInfo()
        {
            //Check if it exists, and if it does deserialize it and carry on 
            var saved = FindOrCreateProcessorValue("ProcessorValueKey", null, null);
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            if (!string.IsNullOrEmpty(saved.Value))
            {
                return serializer.Deserialize<PersonnelModel>(saved.Value); //This value must be JSON Text
            }
            return null;
        }

        /// <summary>
        /// Serializes the whole model into the same processor value that GetUserInfo reads, then
        /// saves the value source so the next loop pass reloads these changes.
        /// </summary>
        public void SaveUserInfo(PersonnelModel item)
        {
            var value = item.ToJSON();
            FindOrCreateProcessorValue("ProcessorValueKey", null, null).Value = value;
            ProcessorValueSource.Save();
        }

        /// <summary>
        /// Used by DataAdapter when connecting to an existing server fails. Creates a new server at
        /// EwsAddress whose service host type is loaded from this connector's assembly.
        /// </summary>
        protected override EwsServerDataAdapter CreateEwsServer()
        {
            return EwsServerDataAdapter.ConnectNew(ServerName, EwsAddress, "", UserName, Password, true, true, "BRARETIA.TeltonikaSMSAlarmConnector.dll", "BRARETIA.TeltonikaSMSAlarmConnector.EwsServer.CustomEwsServiceHost");
        }

    }
}

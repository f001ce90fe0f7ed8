using BRARETIA.TeltonikaSMSAlarmConnector.Example;
using BRARETIA.TeltonikaSMSAlarmConnector.Objects;
using Ews.Client;
using Ews.Common;
using Mongoose.Common;
using Mongoose.Process.Ews;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static BRARETIA.TeltonikaSMSAlarmConnector.Tests.StandIns;

namespace BRARETIA.TeltonikaSMSAlarmConnector.Tests
{
    public class ConnectorTests : IClassFixture<StandIns>
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets a freshly configured
        /// processor; its validation errors are discarded.
        /// </summary>
        private readonly SmsProcessor _processor = Program.Configure(Settings, new List<ValidationResult>());

        [Fact]
        public void RaisedAlarmIsTextedToStaffOnDutyAndGlobalNumberAndAgainOnResetAndNormal()
        {
            // Priority 100 falls in the first member's range 0-500 but not the second's 600-1000.
            // So only 07700900001 and the global number may be texted, and BLR-1, raised before
            // the processor runs, must never be.
            SaveStaff("07700900999", OnDuty("07700900001", 0, 500), OnDuty("07700900002", 600, 1000));
            RaiseAlarm("BLR-1", "Active", 100, "Boiler lockout");
            var from = Outbox().Length;
            using (var running = new RunningProcessor())
            {
                // AHU-7 is raised while the gateway password is "refused". Its alerts must still
                // arrive after the password is set back seven seconds later.
                running.Processor.SmsGatewayPassword = "refused";
                RaiseAlarm("AHU-7", "Active", 100, "Supply fan failed");
                Thread.Sleep(7000);
                running.Processor.SmsGatewayPassword = "admin01";
                Assert.True(WaitForSms(from, "07700900001: Alert: Supply fan failed ID:AHU-7 ( To Acknowledge, reply with ack"));
                Assert.True(WaitForSms(from, "07700900999: Alert: Supply fan failed"));
                RaiseAlarm("AHU-7", "Reset", 100, "Supply fan failed");
                Assert.True(WaitForSms(from, "07700900001: Alert Reset: Supply fan failed"));
                RaiseAlarm("AHU-7", "Normal", 100, "Supply fan failed");
                Assert.True(WaitForSms(from, "07700900001: Alert Normal: Supply fan failed"));
            }
            Assert.DoesNotContain("Boiler lockout", Outbox().Substring(from));
            Assert.DoesNotContain("07700900002", Outbox().Substring(from));
        }

        [Fact]
        public void AckReplyFromStaffAcknowledgesTheAlarmInEcoStruxure()
        {
            SaveStaff(null, OnDuty("07700900001", 0, 500));
            var from = Outbox().Length;
            using (new RunningProcessor())
            {
                RaiseAlarm("CH-3", "Active", 200, "Chiller trip");
                Assert.True(WaitForSms(from, "Chiller trip"));
                // Takes the acknowledgement number from the alert's "reply with ack<n>" text, for
                // example 1 from "...reply with ack1".
                var ackId = Regex.Match(Outbox().Substring(from), @"Chiller trip .*reply with ack(\d+)").Groups[1].Value;
                // The sender is not on the staff list, so the ack is refused and the answer goes
                // to the sender with +44 turned into a leading 0. The alarm stays Active at the
                // source.
                TextIn("+447700900555", "Ack " + ackId);
                Assert.True(WaitForSms(from, "07700900555: Could not ackonowledge ID:" + ackId));
                Assert.Equal(EwsAlarmStateEnum.Active, StateAtSource("CH-3"));
                TextIn("+447700900001", "halt soon");
                TextIn("+447700900001", "Ack " + ackId);
                Assert.True(WaitForSms(from, "07700900001: Alarm Acknowledged successfully"));
                TextIn("+447700900001", "Thanks, stop");
                Assert.True(WaitForSms(from, "07700900001: Alarms stopped for this number"));
            }
            // After the block, the acknowledgement must have reached the alarm source, the
            // gateway's sms_list must come back empty, and the certificate validation callback
            // must be null again.
            Assert.Equal(EwsAlarmStateEnum.Acknowledged, StateAtSource("CH-3"));
            Assert.Equal("", HelperMethods.MakeHttpRequest(Gateway + "/cgi-bin/sms_list?username=admin&password=admin01"));
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }

        [Fact]
        public void EcoStruxureWritesToTheEwsServerLandInTheStaffList()
        {
            SaveStaff(null);
            var from = Outbox().Length;
            using (new RunningProcessor())
            {
                // The body is form-encoded, with %2F for the slash in each alternate id. The later
                // alarm's priority 20 lies in the new range 5-50, so the new global number gets
                // the text.
                new WebClient().UploadString(EwsAddress + "/SetValues", "SMSTeltonika%2FGlobalNumber=07700900777&SMSTeltonika%2FPriorityFrom=5&SMSTeltonika%2FPriorityTo=50");
                var staff = new SmsProcessor().GetUserInfo();
                Assert.Equal(new object[] { "07700900777", 5, 50 }, new object[] { staff.GlobalPhoneNumber, staff.GlobalPriorityFrom, staff.GlobalPriorityTo });
                RaiseAlarm("FCU-9", "Active", 20, "Fan coil fault");
                Assert.True(WaitForSms(from, "07700900777: Alert: Fan coil fault"));
            }
        }

        [Fact]
        public void AckReplyAnswersWhenTheAlarmIsUnknownOrItsAcknowledgementFails()
        {
            SmsProcessor.Personnel = new PersonnelModel { GlobalPhoneNumber = "07700900001" };
            var alarms = new Alarms { AlarmsJson = { new Alarm { Id = "no-such-id", AcknowledgeId = 4, State = EwsAlarmStateEnum.Active } } };
            var from = Outbox().Length;
            // No alarm has acknowledge id 9, so the answer is "Alarm not found". "ack4" without a
            // space does match the alarm, but its Id is unknown at the source, so acknowledging
            // fails and the local state stays Active.
            Reply("ack 9", alarms);
            Assert.True(WaitForSms(from, "07700900001: Could not ackonowledge ID:9 ,Alarm not found"));
            Reply("ack4", alarms);
            Assert.True(WaitForSms(from, "07700900001: Failed to Acknowledged Alarm"));
            Assert.Equal(EwsAlarmStateEnum.Active, alarms.AlarmsJson[0].State);
        }

        [Fact]
        public void HaltStopAndResumeAreAnsweredAndSaved()
        {
            SmsProcessor.Personnel = SaveStaff(null, OnDuty("07700900001", 0, 500));
            var from = Outbox().Length;
            // Each bound is taken after the call, so a MuteUntil of 30 minutes from the call fits
            // in [now+29, now+30]. Stop lasts until midnight tonight, and resume sets StopUntil
            // back to now or earlier.
            Reply("Halt 30", new Alarms());
            Assert.InRange(new SmsProcessor().GetUserInfo().UsersModel[0].MuteUntil, DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(30));
            Reply("stop", new Alarms());
            Assert.Equal(DateTime.Today.AddDays(1), new SmsProcessor().GetUserInfo().UsersModel[0].StopUntil);
            Reply("resume", new Alarms());
            Assert.True(new SmsProcessor().GetUserInfo().UsersModel[0].StopUntil <= DateTime.Now);
            Assert.True(WaitForSms(from, "07700900001: Alarms Halted for 30 minutes to this number"));
            Assert.True(WaitForSms(from, "07700900001: Alarms stopped for this number, until "));
            Assert.True(WaitForSms(from, "07700900001: Alarms will be resumed"));
        }

        [Fact]
        public void AllSendsTheActiveAlarmsOrAboveFiveAsksForYes()
        {
            var alarms = new Alarms();
            // Zones 1-5 are Active and zone 6 is Normal, so "all" finds five active alarms and
            // sends them at once.
            for (var i = 1; i <= 6; i++)
            {
                alarms.AlarmsJson.Add(new Alarm { Message = "Zone " + i + " alarm", AcknowledgeId = i, State = i == 6 ? EwsAlarmStateEnum.Normal : EwsAlarmStateEnum.Active });
            }
            var from = Outbox().Length;
            Reply("all", alarms);
            Assert.True(WaitForSms(from, "07700900001: Alert: Zone 5 alarm"));
            Assert.DoesNotContain("Zone 6", Outbox().Substring(from));

            // With six active alarms the handler asks before sending anything. "ALL" and "Yes"
            // show that the commands ignore case, and the yes then sends all six.
            alarms.AlarmsJson[5].State = EwsAlarmStateEnum.Active;
            from = Outbox().Length;
            Reply("ALL", alarms);
            Assert.True(WaitForSms(from, "07700900001: There are currently 6 Active alarms do you wish to receieve them all?"));
            Assert.DoesNotContain("Alert:", Outbox().Substring(from));
            Reply("Yes", alarms);
            Assert.True(WaitForSms(from, "07700900001: Alert: Zone 6 alarm"));
            Assert.Equal(6, Regex.Matches(Outbox().Substring(from), "Alert: Zone").Count);
        }

        private static EwsAlarmStateEnum StateAtSource(string sourceId)
        {
            return new AlarmItemReader { Address = AlarmSource, PriorityTo = 1000 }.ReadData().DataRead.Single(x => x.SourceId == sourceId).State;
        }

        /// <summary>
        /// Feeds the text to the handler as if 07700900001 had sent it, with the factory's EWS
        /// client pointed at the alarm source.
        /// </summary>
        private void Reply(string text, Alarms alarms)
        {
            var client = MongooseObjectFactory.Current.GetInstance<IManagedEwsClient>();
            _processor.MessageReceiveHandler(new TextMessage { Sender = "07700900001", Text = text }, alarms, client, new EwsConnection { Address = AlarmSource });
        }
    }
}

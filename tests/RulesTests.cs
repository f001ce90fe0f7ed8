/*
 * Unit tests of the connector's rules that need no running processor. They cover setting
 * validation, the round trip of the staff and alarm lists through the processor value store, and
 * the bootstrapper's static folders. They also cover text splitting, who counts as an active user,
 * and how freshly read alarm items are merged into the saved list.
 */
using BRARETIA.TeltonikaSMSAlarmConnector.Example;
using BRARETIA.TeltonikaSMSAlarmConnector.Objects;
using Ews.Common;
using Mongoose.Process.Ews;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using static BRARETIA.TeltonikaSMSAlarmConnector.Tests.StandIns;

namespace BRARETIA.TeltonikaSMSAlarmConnector.Tests
{
    public class RulesTests
    {
        [Fact]
        public void SettingsAreRefusedWhenUserNameEqualsPasswordOrARequiredOneIsMissing()
        {
            var errors = new List<ValidationResult>();
            Program.Configure(Settings, errors);
            Assert.Empty(errors);
            // Later arguments override earlier ones, so UserName and Password both become "same"
            // and only the processor's own Validate rule fails.
            Program.Configure(Settings.Concat(new[] { "UserName=same", "Password=same" }).ToArray(), errors);
            Assert.Equal("UserName and Password cannot be the same", Assert.Single(errors).ErrorMessage);
            errors.Clear();
            // Without EcoPassword only its required check fails. Validate is not reached when an
            // attribute check fails, hence the single error.
            Program.Configure(Settings.Where(setting => !setting.StartsWith("EcoPassword=")).ToArray(), errors);
            Assert.Equal(new[] { "EcoPassword" }, Assert.Single(errors).MemberNames);
        }

        [Fact]
        public void StaffListAndAlarmListAreSavedAndReadBack()
        {
            // Deleting the store's folder under the working directory leaves nothing saved, so
            // GetUserInfo gives null.
            if (Directory.Exists("ProcessorValues"))
            {
                Directory.Delete("ProcessorValues", true);
            }
            Assert.Null(new SmsProcessor().GetUserInfo());
            SaveStaff("07700900999", OnDuty("07700900001", 10, 20));
            var staff = new SmsProcessor().GetUserInfo();
            Assert.Equal("07700900999", staff.GlobalPhoneNumber);
            Assert.Equal(20, staff.UsersModel.Single().PriorityTo);

            // Alarms are saved and read back under the key given, here "SmsProcessor".
            new SmsProcessor().SaveAlarms(new Alarms { NextFreeId = 3, AlarmsJson = { new Alarm { SourceId = "AHU-1", State = EwsAlarmStateEnum.Reset } } }, "SmsProcessor");
            var alarms = new SmsProcessor().GetAlarms("SmsProcessor");
            Assert.Equal(3, alarms.NextFreeId);
            Assert.Equal(EwsAlarmStateEnum.Reset, alarms.AlarmsJson.Single(alarm => alarm.SourceId == "AHU-1").State);
        }

        [Fact]
        public void BootstrapperMapsImagesJsAndCssUnderItsRoot()
        {
            var bootstrapper = new Bootstrapper();
            bootstrapper.Initialise();
            foreach (var folder in new[] { "images", "js", "css" })
            {
                // For each folder exactly one convention may map "/<folder>/site.x" to
                // <root>/<folder>/site.x, and every other convention must give null.
                var files = bootstrapper.Conventions.StaticContentsConventions.Select(convention => convention("/" + folder + "/site.x", bootstrapper.RootPath));
                Assert.Equal(Path.Combine(bootstrapper.RootPath, folder, "site.x"), Assert.Single(files, file => file != null));
            }
        }

        [Fact]
        public void GetNextCharsSplitsATextIntoPartsOfTheGivenLength()
        {
            // Seven characters in parts of three leave a last part of one.
            Assert.Equal(new[] { "abc", "def", "g" }, HelperMethods.GetNextChars("abcdefg", 3));
        }

        [Fact]
        public void ActiveUsersAreThoseOnDutyNowWithinTheirPriorityRangeAndNeitherMutedNorStopped()
        {
            // Priority bounds are inclusive: at 50 the member with 10-50 is active, and at 60 the
            // one with 60-100. The muted and stopped members, the one on tomorrow's day, and those
            // with "soon" or "00:00" are not active, while "23:59" is.
            var muted = OnDuty("07700900003", 0, 100);
            muted.MuteUntil = DateTime.Now.AddMinutes(5);
            var stopped = OnDuty("07700900004", 0, 100);
            stopped.StopUntil = DateTime.Today.AddDays(1);
            var staff = new PersonnelModel
            {
                UsersModel =
                {
                    OnDuty("07700900008", 0, 100, null, "soon"),
                    OnDuty("07700900001", 10, 50),
                    OnDuty("07700900002", 60, 100),
                    muted,
                    stopped,
                    OnDuty("07700900005", 0, 100, DateTime.Now.AddDays(1).DayOfWeek.ToString()),
                    OnDuty("07700900006", 0, 100, null, "00:00"),
                    OnDuty("07700900007", 0, 100, null, "23:59")
                }
            };
            var culture = CultureInfo.CurrentCulture;
            // Results are checked under en-US, and the previous culture is restored in finally so
            // later code on the thread doesn't inherit it.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal(new[] { "07700900001", "07700900007" }, HelperMethods.GetActiveUsers(staff, 50));
                Assert.Equal(new[] { "07700900002", "07700900007" }, HelperMethods.GetActiveUsers(staff, 60));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ConvertedAlarmsTakeTheNextAckIdAndAreUnsentWhenNewOrChanged()
        {
            var processor = new SmsProcessor();
            var current = new Alarms();
            // The first call, with true, marks every converted alarm as already sent and numbers
            // them 1 and 2. The caller adds them itself, because the method returns only alarms
            // not yet in current.
            current.AlarmsJson.AddRange(processor.ConvertAlarmsToJsonObjects(new List<AlarmResultItem> { Item("A", EwsAlarmStateEnum.Active), Item("B", EwsAlarmStateEnum.Active) }, current, true).AlarmsJson);
            Assert.All(current.AlarmsJson, alarm => Assert.True(alarm.MessageSent));
            Assert.Equal(new[] { 1, 2 }, current.AlarmsJson.Select(alarm => alarm.AcknowledgeId));

            // A's Reset item has a new Id yet updates the saved A in place and marks it unsent,
            // while unchanged B stays sent. Only C is new: it gets id 3, and NextFreeId moves to
            // 4.
            var added = processor.ConvertAlarmsToJsonObjects(new List<AlarmResultItem> { Item("A", EwsAlarmStateEnum.Reset), Item("B", EwsAlarmStateEnum.Active), Item("C", EwsAlarmStateEnum.Active) }, current, false);
            var alarmC = Assert.Single(added.AlarmsJson);
            Assert.Equal(new object[] { "C", 3, false }, new object[] { alarmC.SourceId, alarmC.AcknowledgeId, alarmC.MessageSent });
            Assert.Equal(new object[] { EwsAlarmStateEnum.Reset, false }, new object[] { current.AlarmsJson[0].State, current.AlarmsJson[0].MessageSent });
            Assert.True(current.AlarmsJson[1].MessageSent);
            Assert.Equal(4, current.NextFreeId);
        }

        private static AlarmResultItem Item(string sourceId, EwsAlarmStateEnum state)
        {
            // The Id joins source and state, for example "AActive" and "AReset", so a state change
            // also changes the Id.
            return new AlarmResultItem { Id = sourceId + state, SourceId = sourceId, State = state, Priority = 5 };
        }
    }
}

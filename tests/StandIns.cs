using BRARETIA.TeltonikaSMSAlarmConnector.Example;
using BRARETIA.TeltonikaSMSAlarmConnector.Objects;
using Mongoose.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRARETIA.TeltonikaSMSAlarmConnector.Tests
{
    // Runs stubs/standins.py (the gateway and the alarm source) on ports of the tests' own.
    public sealed class StandIns : IDisposable
    {
        public const string Gateway = "https://127.0.0.1:18443", AlarmSource = "http://127.0.0.1:18095/EcoStruxure/DataExchange", EwsAddress = "http://127.0.0.1:18094";
        public static readonly string[] Settings = { "SmsGatewayAddress=127.0.0.1:18443", "SmsGatewayPassword=admin01", "EcoPassword=eco", "EndpointAddress=" + AlarmSource, "EwsAddress=" + EwsAddress };
        private readonly Process _servers;

        public StandIns()
        {
            var script = Path.Combine(Path.GetDirectoryName(typeof(StandIns).Assembly.Location), "standins.py");
            _servers = Process.Start(new ProcessStartInfo("python3", script + " --gateway-port 18443 --ews-port 18095") { UseShellExecute = false });
            // The script is taken as ready once the outbox returns non-null; if that fails within
            // about 20 seconds, the assert makes the constructor throw.
            Assert.True(WaitFor(() => HelperMethods.MakeHttpRequest(Gateway + "/outbox") != null));
        }

        public void Dispose()
        {
            _servers.Kill();
        }

        public static string Outbox()
        {
            return HelperMethods.MakeHttpRequest(Gateway + "/outbox");
        }

        public static void TextIn(string sender, string text)
        {
            HelperMethods.MakeHttpRequest(Gateway + "/inbox/add?sender=" + Uri.EscapeDataString(sender) + "&text=" + Uri.EscapeDataString(text));
        }

        public static void RaiseAlarm(string sourceId, string state, int priority, string message)
        {
            using (var web = new WebClient())
            {
                // Posts the alarm as JSON to /alarms, with Acknowledgeable always set to
                // "Required".
                web.UploadString(AlarmSource + "/alarms", new { SourceId = sourceId, State = state, Acknowledgeable = "Required", Message = message, Priority = priority }.ToJSON());
            }
        }

        // Waits up to 20 seconds for the outbox to hold the line after the first `from` characters.
        public static bool WaitForSms(int from, string line)
        {
            // Passing a length of Outbox() recorded before an action keeps earlier messages from
            // matching.
            return WaitFor(() => Outbox().Substring(from).Contains(line));
        }

        public static bool WaitFor(Func<bool> condition)
        {
            // 200 tries of 100 ms gives the 20-second limit.
            for (var tries = 0; tries < 200 && !condition(); tries++)
            {
                Thread.Sleep(100);
            }
            // The condition is checked once more, so the result reflects the state after the last
            // sleep.
            return condition();
        }

        public static PersonnelModel SaveStaff(string globalNumber, params Users[] users)
        {
            var staff = new PersonnelModel { GlobalPhoneNumber = globalNumber, UsersModel = new List<Users>(users) };
            new SmsProcessor().SaveUserInfo(staff);
            return staff;
        }

        public static Users OnDuty(string phoneNumber, int priorityFrom, int priorityTo, string day = null, string end = "24:00")
        {
            var user = new Users { PhoneNumber = phoneNumber, PriorityFrom = priorityFrom, PriorityTo = priorityTo };
            // By default the user is on duty for all of today, for example Start "00:00" to End
            // "24:00" on "Monday".
            user.WeeklyScheduleNew.Add(new WeeklySchedule { Schedule = { new Schedule { Day = day ?? DateTime.Now.DayOfWeek.ToString(), Start = "00:00", End = end } } });
            return user;
        }
    }

    // The processor as the example program sets it up, run as the host runs it until disposed.
    public sealed class RunningProcessor : IDisposable
    {
        public readonly SmsProcessor Processor = Program.Configure(StandIns.Settings, new List<ValidationResult>());
        private readonly Task _run;

        public RunningProcessor()
        {
            _run = Task.Run(() => Processor.Execute());
            // Startup fails if the EWS address gives no answer within about 20 seconds.
            Assert.True(StandIns.WaitFor(EwsServerAnswers));
            Thread.Sleep(2000);
        }

        private static bool EwsServerAnswers()
        {
            try
            {
                new WebClient().DownloadString(StandIns.EwsAddress);
                return true;
            }
            catch (WebException ex)
            {
                // Any HTTP response, even an error status, counts as answering; only a failure
                // with no response, such as a refused connection, returns false.
                return ex.Response != null;
            }
        }

        public void Dispose()
        {
            // Execute is cancelled and awaited before Dispose, so the processor is not disposed
            // while it is still running.
            Processor.Cancel();
            _run.Wait();
            Processor.Dispose();
        }
    }
}

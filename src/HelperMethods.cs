/*
 * Holds static helpers that talk to an SMS gateway over HTTPS, read alarms through an EWS reader
 * and pick which users to text. Every gateway call builds a query-string URL carrying the
 * credentials and goes through MakeHttpRequest, which returns the response body or null on
 * failure. ReadMessages fetches one message and then deletes it on the device by its index.
 * SendMessage reports success when the response contains "ok".
 */
using Ews.Common;
using BRARETIA.TeltonikaSMSAlarmConnector.Objects;
using Mongoose.Common;
using Mongoose.Process.Ews;
using SxL.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace BRARETIA.TeltonikaSMSAlarmConnector
{
    public class HelperMethods
    {
        public static string MakeHttpRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return true; };
            request.Method = "Get";
            request.KeepAlive = false;
            // The timeout is 5000 ms; a timeout surfaces as an exception from GetResponse and is
            // handled by the catch below.
            request.Timeout = 5000;
            try
            {
                HttpWebResponse Result = (HttpWebResponse)request.GetResponse();
                string bodyResponse = "";
                using (var reader = new StreamReader(Result.GetResponseStream()))
                {
                    bodyResponse = reader.ReadToEnd();
                }

                Console.WriteLine(bodyResponse);
                return bodyResponse;
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Processor, "Error when making HTTP call to SMS Device: " + ex.Message);
                Console.WriteLine(ex);
                return null;
            }
        }
        

        public static List<string> GetActiveUsers(PersonnelModel personnel, int alarmPriority)
        {

            List<string> ListToNotify = new List<string>();
            // The date is written and parsed with the same en-GB culture, so dd/MM/yyyy reads back
            // in that order.
            CultureInfo culture = CultureInfo.GetCultureInfo("en-GB");
            string dateStr = DateTime.Now.ToString("dd/MM/yyyy", culture);
            // The enum name, such as "Monday", must equal Schedule.Day exactly for a schedule
            // entry to apply.
            string dayNow = DateTime.Now.DayOfWeek.ToString();
            DateTime currentTime = DateTime.Now;

            try
            {
                foreach (Users user in personnel.UsersModel)
                {
                    // A user qualifies only when MuteUntil and StopUntil are both in the past and
                    // the priority lies inside the inclusive range. For example, priority 3 passes
                    // for PriorityFrom 1 and PriorityTo 5.
                    if (user.MuteUntil <= DateTime.Now
                       && user.StopUntil <= DateTime.Now
                       && alarmPriority >= user.PriorityFrom
                       && alarmPriority <= user.PriorityTo)
                    {

                        foreach (WeeklySchedule day in user.WeeklyScheduleNew)
                        {
                            // Once the phone number is in the list, the remaining days are
                            // skipped, so a number appears at most once. Two users who share a
                            // number also yield a single entry.
                            if (ListToNotify.Contains(user.PhoneNumber))
                                break;

                            foreach (Schedule schedule in day.Schedule)
                            {
                                if (schedule.Day == dayNow)
                                {

                                    if (schedule.End == "24:00")
                                    {
                                        // "24:00" cannot be parsed as a time, so it becomes 23:59
                                        // and then 23:59:59 below. The schedule object itself is
                                        // changed, so the new value stays on it after this call.
                                        schedule.End = "23:59";
                                    }

                                    string scheduleStart = dateStr + " " + schedule.Start + ":00";
                                    // Start gets ":00" and end gets ":59", so a 09:00 to 17:30
                                    // entry covers 09:00:00 to 17:30:59 today. The check below is
                                    // strict at both ends.
                                    string scheduleEnd = dateStr + " " + schedule.End + ":59";

                                    DateTime startTime, endTime;
                                    if (DateTime.TryParse(scheduleStart, culture, DateTimeStyles.None, out startTime) && DateTime.TryParse(scheduleEnd, culture, DateTimeStyles.None, out endTime)
                                        && endTime > currentTime && startTime < currentTime)
                                    {

                                        ListToNotify.Add(user.PhoneNumber);
                                        break;

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Processor, "Failed while making list of active SMS users. " + ex.Message);
            }
            return ListToNotify;
        }

        public static TextMessage ReadMessages(string deviceIp, string username, string password)
        {


          string url = "https://" + deviceIp + "/cgi-bin/sms_list?username=" + username + "&password=" + password;
            TextMessage message = new TextMessage();
            try
            {
                string MessageReceived = MakeHttpRequest(url);

                // An empty body returns a message with no fields set; a null body fails at Split
                // and lands in the catch.
                if (MessageReceived == "")
                    return message;

                Logger.LogDebug(LogCategory.Processor, "Response from SMS Device when reading message was: " + MessageReceived);

                // The body is read as the lines Index, Date, Sender, Text and Status, in that
                // order, with each prefix stripped. Fewer than five lines throws, and the catch
                // logs it.
                string[] SMS = MessageReceived.Split('\n');

                message.Index = SMS[0].Replace("Index: ", "");
                message.Date = SMS[1].Replace("Date: ", "");
                message.Sender = SMS[2].Replace("Sender: ", "");
                message.Text = SMS[3].Replace("Text: ", "");
                message.Status = SMS[4].Replace("Status: ", "");

                if (message.Sender.Contains("+44"))
                {
                    // Every "+44" in the sender is replaced by "0", so "+441" becomes "01".
                    message.Sender = message.Sender.Replace("+44", "0");
                }

                // The message is deleted right after parsing, so the next call reads the following
                // one. If the deletion throws, the catch logs it and the parsed message is still
                // returned.
                DeleteMessage(deviceIp, username, password, message.Index);

            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Processor, "Error when reading messages from SMS gateway. " + ex.Message);
            }

            return message;
        }

        public static string DeleteMessage(string deviceIp, string username, string password, string id)
        {
            string url = "https://" + deviceIp + "/cgi-bin/sms_delete?username=" + username + "&password=" + password + "&number=" + id;
            try
            {
                string sendresult = MakeHttpRequest(url);
                Logger.LogError(LogCategory.Processor, "Response from SMS Device when Deleting message was: " + sendresult);
                return sendresult;
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Processor, "Http call to delete message from sms gateway failed. " + ex.Message);
                throw;
            }
        }

        public static List<AlarmResultItem> ReadEwsAlarmsActive(AlarmItemReader alarmItemReader)
        {

            try
            {
                // Only the Active, Reset and Normal states are kept. Any failure returns null
                // rather than an empty list, so callers must check for null.
                List<AlarmResultItem> AlarmsList = alarmItemReader.ReadData().DataRead.ToList()
                .Where(alarm => alarm.State == EwsAlarmStateEnum.Active
                || alarm.State == EwsAlarmStateEnum.Reset
                || alarm.State == EwsAlarmStateEnum.Normal).ToList();

                Logger.LogDebug(LogCategory.Processor, "Checked ews for alarms active/reset/normal count:" + AlarmsList.Count);
                return AlarmsList;

            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Processor, "ews call for alarms failed " + ex.Message);
                return null;
            }

        }
        
        public static bool SendMessage(string deviceIp, string username, string password, string message, string contactNumber)
        {
            // Only a leading "+44" is tested, but Replace then swaps every occurrence in the
            // number.
            if (contactNumber.StartsWith("+44"))
            {
                contactNumber = contactNumber.Replace("+44", "0");
            }

            string textMessage = Uri.EscapeDataString(message);
            string url = "https://" + deviceIp + "/cgi-bin/sms_send?username=" + username + "&password=" + password + "&number=" + Uri.EscapeDataString(contactNumber) + "&text=" + textMessage;

            try
            {              
                // The match is case-insensitive and finds "ok" anywhere in the body. A null body
                // throws on ToLower, and the catch returns false.
                if (MakeHttpRequest(url).ToLower().Contains("ok"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Processor, "Error when making http call to SMS gateway " + ex.Message);
                return false;
            }
            return false;
        }
        public static IEnumerable<string> GetNextChars(string str, int iterateCount)
        {
            List<string> parts = new List<string>();
            int position = 0;
            // The string is cut into pieces of iterateCount characters, with a shorter last piece.
            // For example, "abcdefg" with 3 gives "abc", "def" and "g", and an empty string gives
            // an empty list.
            while (position < str.Length)
            {
                if (str.Length - position >= iterateCount)
                {
                    parts.Add(str.Substring(position, iterateCount));
                }
                else
                {
                    parts.Add(str.Substring(position, str.Length - position));
                }

                position += iterateCount;
            }

            return parts;
        }
    }
}

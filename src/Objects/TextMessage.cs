/*
 * Holds one SMS read from the gateway; SmsProcessor takes a null Index to mean no message was
 * returned.
 */
using System;

namespace BRARETIA.TeltonikaSMSAlarmConnector.Objects
{
    public class TextMessage
    {
        public string Index { get; set; }
        public string Date { get; set; }
        public string Sender { get; set; }
        public string Text { get; set; }
        public string Status { get; set; }
    }
}

/*
 * Carries a user's name, id and enabled flag, all as strings.
 */
namespace BRARETIA.TeltonikaSMSAlarmConnector.Objects
{
    public class UserStatus
    {
        public string Username { get; set; }
        public string Userid { get; set; }
        public string Enabled { get; set; }
    }
}

/*
 * Holds the recipient settings that SmsProcessor stores as JSON: per-user entries, plus a global
 * number that receives alarms whose priority falls in the global range.
 */
using System.Collections.Generic;

namespace BRARETIA.TeltonikaSMSAlarmConnector.Objects
{
    public class PersonnelModel
    {
        public List<Users> UsersModel { get; set; }
        public string UrlPassModel { get; set; }
        public string LoginPassword { get; set; }
        public string GlobalPhoneNumber { get; set; }
        public int GlobalPriorityFrom { get; set; }
        public int GlobalPriorityTo { get; set; }
        public string UserSelected { get; set; }
        public bool SceduleSaved { get; set; } 

        public PersonnelModel()
        {
            UsersModel = new List<Users>();
            // The defaults let a global number receive priorities 0 through 1000.
            GlobalPriorityFrom = 0;
            GlobalPriorityTo = 1000;

        }
    }
}

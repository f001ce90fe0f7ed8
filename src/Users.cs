/*
 * Serializable model of one contact: a phone number, an inclusive alarm priority range, mute and
 * stop times, and a weekly schedule that decides when alarms are texted.
 */
using BRARETIA.TeltonikaSMSAlarmConnector.Objects;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

[Serializable]
public class Users
{
    public Users() {
        WeeklyScheduleNew = new List<WeeklySchedule>();
    }

    public string ContactName { get; set; }

    public string PhoneNumber { get; set; }

    public int PriorityFrom { get; set; }

    public int PriorityTo { get; set; }

    public DateTime MuteUntil { get; set; }

    public DateTime StopUntil { get; set; }   

    public bool Enabled { get; set; }

    public List<WeeklySchedule> WeeklyScheduleNew { get; set; }

    public string ScheduleSelected { get; set; }

   }

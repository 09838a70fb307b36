/*
 * Notification schedule: integer cadence and time, a ValidUntil limit, a time zone ID, an active
 * flag and the time of the last update.
 */
using Newtonsoft.Json;
using System;

namespace App.Helpers.Objects
{
    public class NotificationSchedule : BaseModel
    {

        public int Cadence { get; set; }
        public int Time { get; set; }
        public DateTime ValidUntil { get; set; }
        public string TimeZoneId { get; set; }
        public bool Active { get; set; }
        public DateTime Updated { get; set; }

    }
}

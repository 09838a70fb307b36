/*
 * Status of a queued process, which QueueProcessportal.GetEntityStatus deserializes from the
 * server reply.
 */
namespace App.Helpers.Objects
{
    public class QueueProcessingObject
    {
        public string ProcessId { get; set; }
        public long EngityID { get; set; }
        public string Status { get; set; }
    }
}

/*
 * Base for records that link a user to a media item: adds MediaId and UserId.
 */
namespace App.Helpers.Objects
{
    public class MeditationBaseModel : BaseModel
    {
        public long MediaId { get; set; }
        public long UserId { get; set; }
    }
}

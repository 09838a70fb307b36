namespace App.Helpers.Objects
{
    /// <summary>
    /// A viewing joined with the entity it belongs to, as the history endpoint returns it.
    /// </summary>
    public class WatchedMediaExt : WatchedMedia
    {
        public long EntityId { get; set; }
        public string EntityName { get; set; }
        public string EntityThumbnail { get; set; }
        public string EntityAverageColor { get; set; }
        public int EntityType { get; set; }
        public int Premium { get; set; }
    }
}

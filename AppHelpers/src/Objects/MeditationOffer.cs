/*
 * Offer linking a media ID to an integer offer provider type, plus the inherited record fields.
 */
namespace App.Helpers.Objects
{
    /// <summary>
    /// Meditation Offer
    /// </summary>
    public class MeditationOffer:BaseModel
    {
        public int OfferProviderType { get; set; }
        public long MediaId { get; set; }
    }
}

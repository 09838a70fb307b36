/*
 * Promotion entry: display order, image, callback and external URLs, a StartDate to EndDate
 * window, a post-action message and the campaign ID it belongs to.
 */
using System;

namespace App.Helpers.Objects
{
    /// <summary>
    /// Promoted Media
    /// </summary>
    public class Promo : BaseModel
    {

        public int PromoOrderNumber { get; set; }
        public string PromoImageUrl { get; set; }
        public string PromoCallbackUrl { get; set; }
        public string PromoExternalUrl { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string PostActionMessage { get; set; }
        public long PromoCampaignId { get; set; }
    }
}

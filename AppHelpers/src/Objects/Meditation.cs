namespace App.Helpers.Objects
{
    public class Meditation : BaseMediaDetailedModel
    {
        public Meditation()
        {
            // Created eagerly so that FromMeditation can read Rating without a null check, unless
            // deserialization sets it to null.
            AgregatedValues = new AgregatedInformation();
        }
        public AgregatedInformation AgregatedValues { get; set; }

        public int Premium { get; set; }
    }

    /// <summary>
    /// Sums up certain fields to show a friendlier view of the end-user.
    /// </summary>
    public class AgregatedInformation
    {
        /// <summary>
        /// Summed counts supplied by the server; nothing is calculated here.
        /// </summary>
        public int Comments { get; set; }
        public double Rating { get; set; }
        public int Views { get; set; }
        public int Bookmarks { get; set; }
    }
}

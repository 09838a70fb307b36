/*
 * Topic media item; its constructor creates AgregatedValues, and the base constructor creates
 * Details.
 */
namespace App.Helpers.Objects
{
    /// <summary>
    /// Meditation topic
    /// </summary>
    public class Topic : BaseMediaDetailedModel
    {
        
        public Topic()
        {
            AgregatedValues = new AgregatedInformation();
        }
        public AgregatedInformation AgregatedValues { get; set; }
    }
}

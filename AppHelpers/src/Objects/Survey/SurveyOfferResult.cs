using System.Collections.Generic;

namespace App.Helpers.Objects.Survey
{
    /// <summary>
    /// The media and courses offered to the user from a survey result.
    /// </summary>
    public class SurveyOfferResult
    {
        public long SurveyId { get; set; }
        public string OfferHeaderText { get; set; }
        public List<SearchAllResult> Results { get; set; }
    }
}

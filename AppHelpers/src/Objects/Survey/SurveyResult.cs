using System.Collections.Generic;

namespace App.Helpers.Objects.Survey
{
    /// <summary>
    /// Scores of the last passed survey, by scale name.
    /// </summary>
    public class SurveyResult
    {
        public long SurveyId { get; set; }
        public string SurveyName { get; set; }
        public Dictionary<string, int> Results { get; set; }
    }
}

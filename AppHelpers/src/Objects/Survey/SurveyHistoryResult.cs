using System;
using System.Collections.Generic;

namespace App.Helpers.Objects.Survey
{
    /// <summary>
    /// Every pass of one survey with the scores of each pass.
    /// </summary>
    public class SurveyHistoryResult
    {
        public long SurveyId { get; set; }
        /// <summary>
        /// 1 draws a radar chart, 2 a line chart.
        /// </summary>
        public int SurveyType { get; set; }
        public List<PastHistory> History { get; set; }

        public class PastHistory
        {
            public DateTime PassingTime { get; set; }
            public List<ScoreSet> Score { get; set; }
        }

        public class ScoreSet
        {
            public string Name { get; set; }
            public int Score { get; set; }
            public string Color { get; set; }
        }
    }
}

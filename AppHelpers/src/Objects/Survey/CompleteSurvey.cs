using System.Collections.Generic;

namespace App.Helpers.Objects.Survey
{
    /// <summary>
    /// A questionnaire with its questions and the answers offered under every question.
    /// </summary>
    public class CompleteSurvey : BaseModel
    {
        public string Title { get; set; }
        public long Priority { get; set; }
        public List<Question> Questions { get; set; }
        public List<Answer> Answers { get; set; }
    }

    public class Question
    {
        public long Id { get; set; }
        public string TitleFemale { get; set; }
        public string TitleMale { get; set; }
        /// <summary>
        /// Id of the next question; -1 ends the survey.
        /// </summary>
        public long Next { get; set; }
    }

    public class Answer
    {
        public string TitleFemale { get; set; }
        public string TitleMale { get; set; }
        public int Score { get; set; }
    }
}

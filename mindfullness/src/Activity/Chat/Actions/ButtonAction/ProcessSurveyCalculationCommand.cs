/*
 * Records one survey answer in the chat's shared properties. Answers are kept as a JSON map from
 * question id to score under the key "SurveyAnswers"; each Execute reads the map, sets this
 * action's question to its score and writes the map back, creating it on first use. Execute always
 * returns false.
 */
using System.Collections.Generic;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Chat.Actions.ButtonAction
{
    public class ProcessSurveyCalculationCommand : IExecutableResult
    {

        private ProcessSurveyAnswer Action { get; set; }

        private IDictionary<string, string> Properties { get; set; }

        private IChatContext Chat { get; set; }

        public ProcessSurveyCalculationCommand(ProcessSurveyAnswer action, IChatContext chat, IDictionary<string, string> props)
        {
            Action = action;
            Properties = props;
            Chat = chat;
        }



        public bool Execute()
        {
            if (Properties.ContainsKey("SurveyAnswers"))
            {
                var json = Properties["SurveyAnswers"];
                Dictionary<int, int> quetions = JsonConvert.DeserializeObject<Dictionary<int, int>>(json);
                // An answer to a question already in the map replaces the old one, so {"3":2} with
                // question 3 and score 4 becomes {"3":4}; the old entry is removed first because
                // Add on an existing key would throw.
                if (quetions.ContainsKey(Action.QuetionId))
                {
                    quetions.Remove(Action.QuetionId);
                }
                quetions.Add(Action.QuetionId, Action.Score);
                json = JsonConvert.SerializeObject(quetions);
                // Remove then Add replaces the stored string in the dictionary the caller passed
                // in, so later actions sharing that dictionary see the update.
                Properties.Remove("SurveyAnswers");
                Properties.Add("SurveyAnswers", json);
            }
            else
            {
                var dit = new Dictionary<int, int>();
                dit.Add(Action.QuetionId, Action.Score);
                Properties.Add("SurveyAnswers", JsonConvert.SerializeObject(dit));
            }
            return false;
        }
    }
}

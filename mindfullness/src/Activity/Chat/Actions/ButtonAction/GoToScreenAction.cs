/*
 * Handles a chat button that sends the user to another app screen. When the action carries a
 * condition, the work is handed to ConditionCommand; otherwise the screen name is mapped to an
 * activity type and the app navigates there with history cleared. For the mood recommendations
 * screen, the chosen mood and its emotions are read from the shared chat properties, saved locally
 * and sent to EmotionPortal, and navigation happens from that call's callbacks. Execute returns
 * false on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using App.Background.Work.Helpers;
using App.Helpers.Entities;
using App.Helpers.Objects;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.Base;
using mindfullness.src.Activity.Landing;
using mindfullness.src.Activity.Mood;
using mindfullness.src.Helpers;
using Newtonsoft.Json;

namespace mindfullness.src.Activity.Chat.Actions.ButtonAction
{
    public class GoToScreenAction : IExecutableResult
    {

        /// <summary>
        /// The action
        /// </summary>
        private GoToAppAction Action { get; set; }

        /// <summary>
        /// The properties
        /// </summary>
        private IDictionary<string, string> Properties { get; set; }

        /// <summary>
        /// The controller
        /// </summary>
        private DalvetraBaseActivity Controller { get; set; }

        /// <summary>
        /// The chat
        /// </summary>
        private IChatContext Chat { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GoToScreenAction" /> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="controller">The controller.</param>
        /// <param name="chat">The chat.</param>
        /// <param name="props">The props.</param>
        public GoToScreenAction(GoToAppAction action, DalvetraBaseActivity controller, IChatContext chat, IDictionary<string, string> props)
        {
            Action = action;
            Properties = props;
            Controller = controller;
            Chat = chat;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        public bool Execute()
        {


            // A condition takes precedence over the screen name, and whatever
            // ConditionCommand.Execute returns, this method still returns false.
            if (Action.Condition != null)
            {
                ConditionCommand cond = new ConditionCommand(Controller, Action, Chat, Properties);
                if (cond.Execute())
                {
                }
            }
            else if (Controller != null)
            {
                // GetController yields null for any name other than the two it knows, and that
                // null then reaches the plain navigation branch below.
                Type tp = GetController(Action.ScreenName);
                if (tp == typeof(MoodRecomendationsActivity))
                {
                    // The mood flow runs only when the mood key is present; the other keys read
                    // below (UserSelectedMoods, EmotionList) are looked up by indexer, so they
                    // must be present too or the lookup throws.
                    if (Properties.ContainsKey("{UserSelectedMood}"))
                    {
                        string emotions = Properties["UserSelectedMoods"];
                        string[] emotionsSelected = null;
                        Dictionary<string, string> dit = new Dictionary<string, string>();
                        var json = Properties["EmotionList"];
                        EmotionRequestResult emotionList = JsonConvert.DeserializeObject<EmotionRequestResult>(json);
                        string emotion = Properties["{UserSelectedMood}"];


                        // A comma list such as "calm,happy" becomes ["calm","happy"]; an empty or
                        // whitespace list is instead replaced on the next step by the emotion
                        // names of the first reaction whose Uk matches the mood, compared without
                        // case.
                        if (emotions != null)
                            emotionsSelected = emotions.Split(',');
                        if (string.IsNullOrWhiteSpace(emotions))
                            emotionsSelected = emotionList.Reactions.Where(r => r.Uk.Equals(emotion, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Emotions.Select(e => e.EmotionName).ToArray();

                        // The response combines the mood, the comma-joined emotions and the local
                        // user's id, stamped with local time.
                        MoodResponse response = new MoodResponse();
                        response.Emotions = string.Join(",", emotionsSelected);
                        response.Mood = emotion;
                        response.UserId = LocalUser.Get(Controller).Id; ;
                        response.SavedAt = DateTime.Now;
                        // The response is kept in preferences under "recomendations" before the
                        // upload starts, so it is stored even if the upload fails.
                        PreferencesHelper.SaveValue(Controller, "recomendations", JsonConvert.SerializeObject(response));
                        // The first callback moves navigation onto the UI thread to open the
                        // recommendations screen; the last callback sends the user to the landing
                        // menu instead.
                        EmotionPortal.PutEmotion(response, (art) =>
                        {

                            Controller.ExecuteOnUIThread(() =>
                            {
                                // The screen receives the emotions space-joined under "sc", so
                                // ["calm","happy"] gives "calm happy", while the saved response
                                // keeps "calm,happy".
                                dit.Add("sc", string.Join(' ', emotionsSelected));
                                Navigation.GoToClearHistory(Controller, tp, dit, true);
                            });

                        }, null, (a, b) =>
                        {
                            Navigation.GoToClearHistory(Controller, typeof(LandingMenuActivity), true);
                        });
                        return false;
                    }
                    else
                        Navigation.GoToClearHistory(Controller, typeof(LandingMenuActivity), true);
                }
                else
                {
                    // Every other type, including null from GetController, is navigated to with
                    // history cleared and no extra values.
                    Navigation.GoToClearHistory(Controller, tp, true);
                }
            }
            return false;
        }



        /// <summary>
        /// Gets the controller.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        protected Type GetController(string parameter)
        {
            // Matching ignores case, so "MainScreen" also works; parameter must not be null, since
            // Equals is called on it.
            if (parameter.Equals("mainscreen", StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(LandingMenuActivity);
            }
            else if (parameter.Equals("moodsugestion", StringComparison.InvariantCultureIgnoreCase))
            {
                return typeof(MoodRecomendationsActivity);
            }
            return null;
        }
    }
}

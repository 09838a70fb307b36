/*
 * Asks the user how they feel and offers one button per emotion fetched from EmotionPortal. After
 * the intro message, the fetched result is rendered as buttons on the UI thread. It is also stored
 * as JSON under "EmotionList" in the chat context properties, and then ActionExecuted is raised
 * with NextAction. Each emotion button replays the choice as the user's message, adds two bot
 * replies and saves the choice under "{UserSelectedMood}". SayActionCommand later substitutes that
 * key into text. A back button is appended last.
 */
using System;
using System.Collections.Generic;
using App.Background.Work.Helpers;
using App.Helpers.Objects;
using App.Helpers.Portals;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.SharedLogic.Chat.Objects;
using App.Helpers.SharedLogic.Chat.Objects.Base;
using mindfullness.src.Activity.Base;
using mindfullness.src.Activity.Chat.Actions.ButtonAction;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace mindfullness.src.Activity.Chat.Actions
{
	public class ShowEmotionButtonsChatAction: IChatAction, IAsyncChatAction
	{
		private DalvetraBaseActivity Controller { get; set; }

		private ChatActionTypeText Model { get; set; }

		public ShowEmotionButtonsChatAction(DalvetraBaseActivity controller, BaseChatAction baseChatAction) {
			this.Controller = controller;
			this.Model = baseChatAction as ChatActionTypeText;
		}

		#region IChatAction implementation

		public int Order => this.Model.Order;

		public int NextAction { get => this.Model.NextItem;
			set => this.Model.NextItem = value; }

		#endregion

		#region IAsyncChatAction implementation

		public event ExecutionFinished ActionExecuted;
		public event ErrorOccured OnError;

		public void Execute (IChatContext chatContext)
		{
			try
			{
				var userSex = PreferencesHelper.GetValue(this.Controller, "UserSex");
				Dictionary<string, string> props = new Dictionary<string, string> ();

				props.Add ("{UserSex}", userSex);

				ActionSay.Say (chatContext, this.Model.MessageFemale, this.Model.MessageMale, this.Model.Name, props);

				EmotionPortal.GetEmotions ((result) => {
					
					// Rendering, storing the list and raising ActionExecuted all run inside the
					// UI-thread callback, in that order, so the list is already stored when
					// ActionExecuted fires.
					Controller.ExecuteOnUIThread(() => {
					ProcessResult(chatContext, result);

					var jsonList = JsonConvert.SerializeObject (result);

					// Any list left by an earlier run is removed first, because Add throws on a
					// duplicate key.
					if (chatContext.Properties.ContainsKey ("EmotionList")) {
						chatContext.Properties.Remove ("EmotionList");
					}
					chatContext.Properties.Add ("EmotionList", jsonList);

					ActionExecuted?.Invoke(this.NextAction, this);
						});
				}, null, (code, content) => {
					 OnError?.Invoke(new Exception("EmotionPortal.GetEmotions Error code "+code.ToString()), this);
				});
			} catch (Exception error) {
				OnError?.Invoke (error, this);
			}
		}

		#endregion
		/// <summary>
		/// The back button echoes its own label as the user's message and jumps to the fixed action
		/// 16.
		/// </summary>
		protected IAppChatAction GetBackButton(IChatContext chatContext) {
			var button = new DalvetraChatButton ();
			button.UserFacingName = "Назад";
			button.NextAction = 16;

			button.Action = new List<IButtonAction> { new SayAction { Name = "Ви", Text = button.UserFacingName } };

			return new CreateSignleButtonActionChatAction (button, this.Controller);
		}

		/// <summary>
		/// Buttons follow the order of result.Reactions, each labelled with the reaction's Uk text
		/// and pointing at action 999. The back button is always added last.
		/// </summary>
		protected void ProcessResult(IChatContext chatContext, EmotionRequestResult result) {
			var actions = new List<IAppChatAction> ();
			foreach (var r in result.Reactions) {
				var chatButton = new DalvetraChatButton ();
				chatButton.UserFacingName = r.Uk;
				chatButton.Action = GenerateActions(r);
				chatButton.NextAction = 999;

				actions.Add (new CreateSignleButtonActionChatAction (chatButton, this.Controller));
			}

			actions.Add (GetBackButton (chatContext));

			chatContext.RenderNextActions (actions, false, false);
		}

		/// <summary>
		/// Each list holds four actions: the user's echo, two bot messages and the save. The first
		/// bot reply depends on whether the label is one of the two named reactions, and the second
		/// reply is the same for every reaction.
		/// </summary>
		protected List<IButtonAction> GenerateActions(EmotionReaction er) {
			var returnActions = new List<IButtonAction> ();

			returnActions.Add(new SayAction{ Name = "Ви", Text = er.Uk});

			if(!er.Uk.Equals("Радість", StringComparison.CurrentCultureIgnoreCase) && !er.Uk.Equals("Наповненість", StringComparison.CurrentCultureIgnoreCase)) {
				returnActions.Add(new SayAction{ Name = "Dalvetra", Text = "Мені дуже шкода, що Ви так почуваєтесь зараз"});
				returnActions.Add(new SayAction{ Name = "Dalvetra", Text = "Виберіть будь ласка емоції зі списку, щоб моя рекомендація була максимально ефективною"});
			} else {
				returnActions.Add(new SayAction{ Name = "Dalvetra", Text = "Я радію разом з Вами!"});
				returnActions.Add(new SayAction{ Name = "Dalvetra", Text = "Виберіть будь ласка емоції зі списку, щоб моя рекомендація була максимально ефективною"});
			}

			var save = new SaveAction ();
			save.SavePropertyKey = "{UserSelectedMood}";
			save.SavePropertyValue = er.Uk;

			returnActions.Add (save);

			return returnActions;
		}
	}
}

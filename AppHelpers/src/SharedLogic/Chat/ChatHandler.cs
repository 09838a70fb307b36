/*
 * Declares the contracts for a chat flow built from actions. Each action executes against a chat
 * context, has an order and a settable next-action number, and raises an error event. The context
 * renders messages and choice, text, time and emotion inputs, and holds the action list and the
 * previous action. It also appends actions built from a survey and raises events for view resizing
 * and permission requests.
 */
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.Objects.Survey;
using System;
using System.Collections.Generic;

namespace App.Helpers.SharedLogic.Chat
{
	/// <summary>
	/// The handler gets an int with the next action and the action that finished.
	/// </summary>
	public delegate void ExecutionFinished(int nextActon, IChatAction action);

	public interface IAsyncChatAction
	{
		event ExecutionFinished ActionExecuted;
	}

	public delegate void ErrorOccured(Exception ex, IChatAction obj);
	public interface IChatAction
	{
		void Execute(IChatContext chatContext);
		event ErrorOccured OnError;

		int Order { get; }
		int NextAction { get; set; }
	}

	public interface IAppChatAction : IChatAction
	{
		string UserFacingName { get; }
	}

	/// <summary>
	/// Splits the actions it groups into three lists, named for user, bot and app.
	/// </summary>
	public interface IChatColaboration : IChatAction
	{
		List<IChatAction> UserAction { get; }
		List<IChatAction> BotAction { get; }
		List<IChatAction> AppAction { get; }
	}

    public interface IChatContext
    {
        void PushLeftMessage(string message, string userName);
		void PushRightMessage(string message, string userName);
        /// <summary>
        /// buildOneRow defaults to false, so existing callers keep the default layout.
        /// </summary>
        void RenderNextActions(List<IAppChatAction> actions, bool skipAnimation, bool buildOneRow = false);
        void RenderTextInputAction(List<IAppChatAction> actions);
        void RenderTimeInputAction(List<IAppChatAction> actions);
        void RenderLoadingAction();
		List<IChatAction> ChatActions { get; }
		System.Threading.Tasks.Task AppendChatActions(CompleteSurvey survey);
        void AddDynamicTextItem(string ftext, string mtext, string name, int order, int nextItem);
        void AddDynamicItem(IChatAction sbca);
		string GetInputResult();
        IChatAction PreviousAction { get; set; }
        void ShowEmotions(List<string> emotions, List<IAppChatAction> actions);
		IDictionary<string, string> Properties { get; set; }

		event MessagedAdded ViewNeedResize;
		event PermissionRequest NeedPermissionRequest;

		/// <summary>
		/// These delegate types are nested in the interface, so handlers name them as
		/// IChatContext.MessagedAdded and IChatContext.PermissionRequest.
		/// </summary>
		delegate void MessagedAdded(int viewHeight);
		delegate void PermissionRequest(string permission);
	}
}

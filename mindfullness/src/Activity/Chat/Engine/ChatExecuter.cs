/*
 * Runs a chat script step by step. Actions in the chat context are addressed by their Order, a run
 * starts at Order 0, and each finished action names the next one through NextAction. Synchronous
 * actions continue at once, queuing the next step 200ms later through the activity's
 * ExecuteOnUIThread. Asynchronous actions show a loading item and continue only when they raise
 * ActionExecuted with the next order. Completed user actions are stored as the chat's
 * PreviousAction, and errors divert the script to an error step and, for button actions, back to
 * the main screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using App.Helpers.Worker;
using mindfullness.src.Activity.Base;
using Android.Drm;
using App.Background.Work.Helpers;
using Java.Sql;
using mindfullness.src.Activity.Chat.Actions;
using mindfullness.src.Activity.Chat.Actions.ButtonAction;
using App.Helpers.SharedLogic.Chat.Objects;

namespace mindfullness.src.Activity.Chat.Engine
{
    public class ChatExecuter
    {
        protected IChatContext Chat { get; set; }
        protected DalvetraBaseActivity Cntrl { get; set; }
        public ChatExecuter(IChatContext c, DalvetraBaseActivity controller) {
            Chat = c;
            Cntrl = controller;
        }
        public void Execute() {
            // Uses the first action with Order 0 as the entry point.
            var act = Chat.ChatActions.Where(act => act.Order == 0).FirstOrDefault();
            ActionBeingExecuted = act;
            Execute(act);
        }
        IChatAction ActionBeingExecuted { get; set; }
        public void Execute(IChatAction executedAction) {
            ActionBeingExecuted = executedAction;
            // Removing the handler before adding it keeps exactly one OnError subscription from
            // this executor, even when the same action object runs again.
            executedAction.OnError -= ExecutedAction_OnError;
            executedAction.OnError += ExecutedAction_OnError;
            // Asynchronous actions return right after starting; the next step and PreviousAction
            // are handled in ChatExecuter_ActionExecuted.
            if (executedAction is IAsyncChatAction) {
                Chat.RenderLoadingAction();
                (executedAction as IAsyncChatAction).ActionExecuted -= ChatExecuter_ActionExecuted;
                (executedAction as IAsyncChatAction).ActionExecuted += ChatExecuter_ActionExecuted;
                executedAction.Execute(Chat);
                return;
            }
            executedAction.Execute(Chat);
            if(executedAction is IUserChatAction) {
                Chat.PreviousAction = executedAction;
            }
            // If several actions share the order the first one wins, and if none matches the run
            // stops here.
            var nextAct = Chat.ChatActions.Where(act => act.Order == executedAction.NextAction).FirstOrDefault();
            ExecuteNextAction(nextAct);
        }

        protected void ExecuteNextAction(IChatAction nextAct) {
            // A null action ends the run; otherwise the step is queued 200ms later and invoked
            // through ExecuteOnUIThread.
            if (nextAct != null)
                WithDelay.Execute(200, () => Cntrl.ExecuteOnUIThread(() => Execute(nextAct)));
        } 

        /// <summary>
        /// Errors raised after the activity is destroyed are dropped without a report. Otherwise
        /// the state is collected for the error report, and if the activity, the chat or the action
        /// is missing the error is only reported.
        /// </summary>
        private void ExecutedAction_OnError(Exception ex, IChatAction obj) {
            if(Cntrl != null && Cntrl.IsDestroyed) {
                return;
            }
            Dictionary<string,string> additionalVariables = new Dictionary<string, string>();
            additionalVariables.Add("Cntrl == null",(Cntrl == null).ToString());
            if (Cntrl != null) {
                additionalVariables.Add("Cntrl.IsDestroyed", Cntrl.IsDestroyed.ToString());
            }
            additionalVariables.Add("Chat == null", (Chat == null).ToString());
            if(obj != null) {
                additionalVariables.Add("obj.GetType()", obj.GetType().ToString());
                additionalVariables.Add("obj.Order", obj.Order.ToString());
                additionalVariables.Add("obj.NextAction", obj.NextAction.ToString());
            }
            if (Cntrl == null || Chat == null || obj == null) {
                ErrorHandler.HandleBaseError(ex, additionalVariables);
                return;
            }
            obj.OnError -= ExecutedAction_OnError;
            // The failed action is detached and its NextAction set to -1 in place of its scripted
            // successor.
            obj.NextAction = -1;
            // Order 39909 is looked up as the error step; a script without one has no error step.
            var errorAction = Chat.ChatActions.Where(act => act.Order == 39909).FirstOrDefault();
            // For button actions the error step gets NextAction -1 and the user is sent to the
            // main screen after 2 seconds; the error step is queued at 200ms, so it shows before
            // that navigation.
            if (obj is ShowButtonsChatAction) {
                if (errorAction != null)
                    errorAction.NextAction = -1;
                WithDelay.Execute(2000, () => Cntrl.ExecuteOnUIThread(() => 
                GenerateFatalCharErrorExecutable().Execute()
                ));
            }
            ExecuteNextAction(errorAction);
            ErrorHandler.HandleBaseError(ex, additionalVariables);
        }

        /// <summary>
        /// Raised by asynchronous actions with the order to run next. The handler detaches itself,
        /// so one completion continues the script only once. For PreviousAction it records
        /// ActionBeingExecuted, the action most recently passed to Execute, rather than the action
        /// argument.
        /// </summary>
        private void ChatExecuter_ActionExecuted(int nextActon, IChatAction action) {
            (action as IAsyncChatAction).ActionExecuted -= ChatExecuter_ActionExecuted;
            if (ActionBeingExecuted is IUserChatAction) {
                Chat.PreviousAction = ActionBeingExecuted;
            }
            var nextAct = Chat.ChatActions.Where(act => act.Order == nextActon).FirstOrDefault();
            if (nextAct != null)
                WithDelay.Execute(200, () => Cntrl.ExecuteOnUIThread(() => Execute(nextAct)));
        }

        private IExecutableResult GenerateFatalCharErrorExecutable() {
            // Builds a navigation to the screen named mainscreen with no extra variables.
            return new GoToScreenAction(new GoToAppAction() { ScreenName = "mainscreen" }, Cntrl, Chat, new Dictionary<string, string>());
        }
    }
}

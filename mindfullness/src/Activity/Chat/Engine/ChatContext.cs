/*
 * Renders a chat screen inside an activity: message bubbles stacked in a RelativeLayout and, in a
 * separate action container, the controls for the next answer (buttons, a text field, a time
 * control, an emotion picker or a spinning hourglass). Bubble pushes run on the UI thread and
 * chain each new bubble below the previous one through LastMessageId. Every Render method swaps
 * the container's content inside the end handler of an animation from
 * PerformActionContatinerAnimation, so the old controls stay until that first animation finishes.
 * GetInputResult later reads back whichever input control the swap left in the container, and the
 * chat actions themselves are kept in a ChatSource.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using AndroidX.AppCompat.Widget;

using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls.TextFields;

using App.Helpers.SharedLogic.Chat;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using mindfullness.src.Activity;
using mindfullness.src.Activity.Base;
using mindfullness.src.Controls;
using mindfullness.src.Controls.MoodEmotions;
using mindfullness.src.Controls.TimeView;
using mindfullness.src.Helpers;

namespace mindfullness.src.Activity.Chat.Engine
{
    /// <summary>
    /// Each instance is bound to the one activity and ChatSource given to the constructor; the view
    /// containers are looked up from that activity on each access.
    /// </summary>
    public class ChatContext : IChatContext
    {
        protected DalvetraBaseActivity Ctx { get; set; }
        /// <summary>
        /// Starts as an empty dictionary; nothing in this class reads or writes it.
        /// </summary>
        public IDictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Id of the most recently pushed bubble, shared by both push methods. It stays 0 until the
        /// first push, and View.GenerateViewId returns only positive ids, so 0 means no bubble yet.
        /// </summary>
        private int LastMessageId { get; set; }

        private ChatSource Source { get; set; }

        public ChatContext(DalvetraBaseActivity controller, ChatSource cs)
        {
            Ctx = controller;
            Properties = new Dictionary<string, string>();
            Source = cs;
        }

        /// <summary>
        /// Raised with 0 after each bubble is added and after a non-TextView control set finishes
        /// its second animation.
        /// </summary>
        public event IChatContext.MessagedAdded ViewNeedResize;
        /// <summary>
        /// Raised only by RenderTimeInputAction, with the post-notifications permission name.
        /// </summary>
        public event IChatContext.PermissionRequest NeedPermissionRequest;

        /// <summary>
        /// Adds a bubble on the left. Its colors are the reverse of PushRightMessage: the bubble is
        /// tinted with the reverse color and the text uses the regular one.
        /// </summary>
        public void PushLeftMessage(string message, string userName)
        {
            Ctx.ExecuteOnUIThread(() =>
            {
                // Both labels get a fixed width of 80% of the window, e.g. 1080 px gives 864 px;
                // the bubble wraps around them.
                var width = (int)(UiStyles.Instance.GetWindowWidth * 0.8);
                var margins = 5;
                var tv = PrepareMessageLabel(margins, width, message);
                // The message label is ruled below the user label, so the name sits above the text
                // inside the bubble.
                var tv2 = PrepareUserLabel(margins, width, userName);
                (tv.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.Below, tv2.Id);

                var rnl = new RoundedRelativeLayout(Ctx);
                rnl.Id = View.GenerateViewId();                
                rnl.SetBackgroundResource(Resource.Drawable.normal_text_shape_bak);
                RelativeLayout.LayoutParams rlparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Left bubbles always get the 20dp top and left margins, the first one included.
                rnl.LayoutParameters = rlparams;
                (rnl.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = (rnl.LayoutParameters as RelativeLayout.LayoutParams).LeftMargin = (int)Ctx.Resources.GetDimension(Resource.Dimension.chat_margin_20dp);
                // The Below rule anchors this bubble under the previous one; without it every
                // bubble would sit at the top of ChatView, overlapping. The first bubble has
                // nothing to anchor to.
                if (LastMessageId > 0)
                {
                    (rnl.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.Below, LastMessageId);
                }                
                rnl.AddView(tv2);
                rnl.AddView(tv);
                
                // SrcIn recolors only the drawable's opaque pixels with the chosen color, so the
                // rounded shape is kept.
                ColorFilter filter = new PorterDuffColorFilter(TextBackgroundHelper.GetReverseDarkOnFrontDuringDayColors(Ctx), PorterDuff.Mode.SrcIn);
                rnl.Background.SetColorFilter(filter);
                tv.SetTextColor(UiStyles.Instance.GetColorStateList(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Ctx), Ctx));
                tv2.SetTextColor(UiStyles.Instance.GetColorStateList(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Ctx), Ctx));
                ChatView.AddView(rnl);
                // Recorded after AddView so the next bubble, from either side, is placed below
                // this one.
                LastMessageId = rnl.Id;
                // Raised as in PushRightMessage: the handler scrolls to the bottom after the new
                // bubble is laid out, so it is visible.
                ViewNeedResize(0);
                rnl.StartAnimation(PerformMessageAnimation(rnl));
            });
        }


        /// <summary>
        /// Mirrors PushLeftMessage for the right side, with bubble and text colors swapped.
        /// </summary>
        public void PushRightMessage(string message, string userName)
        {
            Ctx.ExecuteOnUIThread(() => {
                var rightMargin = (int)Ctx.Resources.GetDimension(Resource.Dimension.chat_margin_16dp);
                var width = (int)(UiStyles.Instance.GetWindowWidth * 0.8);
                // The left margin takes the remaining 20% of the width and pushes the bubble
                // right: 1080 − 864 = 216 px.
                var leftMargin = UiStyles.Instance.GetWindowWidth - width;
                var margins = 5;
                var tv = PrepareMessageLabel(margins, width, message);
                var tv2 = PrepareUserLabel(margins, width, userName);
                (tv.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.Below, tv2.Id);

                var rnl = new RoundedRelativeLayout(Ctx);
                rnl.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                rnl.Id = View.GenerateViewId();
                (rnl.LayoutParameters as RelativeLayout.LayoutParams).LeftMargin = leftMargin;
                (rnl.LayoutParameters as RelativeLayout.LayoutParams).RightMargin = rightMargin;                
                rnl.SetBackgroundResource(Resource.Drawable.normal_text_shape_bak);
                // Unlike left bubbles, a right bubble gets the 20dp top margin only when another
                // bubble precedes it.
                if (LastMessageId > 0)
                {                    
                  (rnl.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.Below, LastMessageId);
                  (rnl.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = (int)Ctx.Resources.GetDimension(Resource.Dimension.chat_margin_20dp);                    
                }
                
                rnl.AddView(tv2);
                rnl.AddView(tv);
                ColorFilter filter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Ctx), PorterDuff.Mode.SrcIn);
                rnl.Background.SetColorFilter(filter);
                ChatView.AddView(rnl);
                LastMessageId = rnl.Id;
                tv.SetTextColor(UiStyles.Instance.GetColorStateList(TextBackgroundHelper.GetReverseDarkOnFrontDuringDayColors(Ctx), Ctx));
                tv2.SetTextColor(UiStyles.Instance.GetColorStateList(TextBackgroundHelper.GetReverseDarkOnFrontDuringDayColors(Ctx), Ctx));
                ViewNeedResize(0);
                rnl.StartAnimation(PerformMessageAnimation(rnl));
            });
        }


        /// <summary>
        /// Builds the bold message text at the given width, with 5dp left and bottom margins
        /// converted to pixels.
        /// </summary>
        protected TextView PrepareMessageLabel(int leftMargin, int width, string message)
        {
            var tv = new DayNightTextView(Ctx);
            tv.Id = View.GenerateViewId();
            tv.SetTypeface(tv.Typeface, TypefaceStyle.Bold);
            var rlparams = new RelativeLayout.LayoutParams(width, ViewGroup.LayoutParams.WrapContent);
            rlparams.LeftMargin = Ctx.GetPxFromDP(5);
            rlparams.BottomMargin = Ctx.GetPxFromDP(5);
            tv.LayoutParameters = rlparams;
            tv.Text = message;
            return tv;
        }
        /// <summary>
        /// Builds the normal-weight name label; its generated id is what the message label's Below
        /// rule points to.
        /// </summary>
        protected TextView PrepareUserLabel(int leftMargin, int width, string userName)
        {
            var tv2 = new DayNightTextView(Ctx);
            tv2.Id = View.GenerateViewId();
            tv2.Text = userName;
            tv2.SetTypeface(tv2.Typeface, TypefaceStyle.Normal);
            var rlparams2 = new RelativeLayout.LayoutParams(width, ViewGroup.LayoutParams.WrapContent);
            rlparams2.LeftMargin = Ctx.GetPxFromDP(5);
            rlparams2.BottomMargin = Ctx.GetPxFromDP(5);
            rlparams2.TopMargin = Ctx.GetPxFromDP(5);
            tv2.LayoutParameters = rlparams2;
            return tv2;
        }

        /// <summary>
        /// Shows a set of answer buttons from ActionButtonGenerator, passing buildOneRow through.
        /// Null actions, container or buttons are recorded as keys with ErrorHandler.
        /// </summary>
        public void RenderNextActions(List<IAppChatAction> actions, bool skipAnimation, bool buildOneRow = false)
        {
            if(actions == null)
            {
                ErrorHandler.AddKey("actions", "null");
            }
            if(ActionContatiner == null)
            {
                ErrorHandler.AddKey("ActionContatiner", "null");
            }
            ActionButtonGenerator generator = new ActionButtonGenerator(Ctx,this);
            var newButtons = generator.GetButtons(actions, actions.Count, buildOneRow, out var r);
            if(newButtons == null)
            {
                ErrorHandler.AddKey("newButtons", "null");
            }
            // The buttons are not added here; they replace the container's content when the
            // animation built for them ends.
            ActionContatiner.StartAnimation(PerformActionContatinerAnimation(newButtons));            
        }

        /// <summary>
        /// Loads the bubble scale-in animation with a 300 ms duration; FillAfter keeps the view in
        /// its final animated state after it ends.
        /// </summary>
        protected Animation PerformMessageAnimation(View view)
        {
            Animation animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Ctx, Resource.Animation.scalein_message);
            animation.Duration = 300;
            animation.FillAfter = true;
            return animation;

        }

        /// <summary>
        /// Returns an animation whose end handler does the actual content swap: it clears the
        /// container, adds firstElement if given, adds view ruled below it, then starts a second
        /// 300 ms animation on the container. The caller must start the returned animation on
        /// ActionContatiner, or the swap never happens.
        /// </summary>
        protected Animation PerformActionContatinerAnimation(View view, View firstElement = null)
        {
            Android.Views.Animations.Animation animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Ctx, Resource.Animation.fadein_actionContainer);
            animation.Duration = 300;
            animation.FillAfter = true;
            animation.AnimationEnd += (s, b) =>
            {
                // Disposes the finished first animation before the content is replaced.
                ActionContatiner.Animation?.Dispose();
                // Goes through the helper so that a spinning hourglass left in the container has
                // its animation cleared first.
                RemoveAllViews(ActionContatiner);
                if (firstElement != null)
                {
                    ActionContatiner.AddView(firstElement);
                    (view.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.Below, firstElement.Id);
                }
                ActionContatiner.AddView(view);
                Animation animatioOut = Android.Views.Animations.AnimationUtils.LoadAnimation(Ctx, Resource.Animation.fadeout_actionContainer);
                animatioOut.Duration = 300;
                animatioOut.FillAfter = true;
                // In this file only RenderLoadingAction passes a TextView as view; that case gets
                // no resize event and leaves the balancer alone.
                if (!(view is TextView))
                {
                    animatioOut.AnimationEnd += (d, e) =>
                    {
                        ActionContatiner.Animation?.Dispose();
                        ViewNeedResize(0);
                    };

                    // The balancer's minimum height is set from the container's measured height
                    // only while it is still 0.
                    if (BalancerContainer.MinimumHeight == 0)
                    {
                        BalancerContainer.SetMinimumHeight(ActionContatiner.MeasuredHeight);
                    }
                }
                ActionContatiner.StartAnimation(animatioOut);

            };

            return animation;
        }

        /// <summary>
        /// Shows a full-width text field with a one-row button set below it; the field becomes
        /// firstElement of the swap.
        /// </summary>
        public void RenderTextInputAction(List<IAppChatAction> actions)
        {
            if (actions == null)
            {
                ErrorHandler.AddKey("actions", "null");
            }
            if (ActionContatiner == null)
            {
                ErrorHandler.AddKey("ActionContatiner", "null");
            }

            var et = CreateTextView();

            ActionButtonGenerator generator = new ActionButtonGenerator(Ctx, this);
            var newButtons = generator.GetButtons(actions, actions.Count, true, out var r);
            if (newButtons == null)
            {
                ErrorHandler.AddKey("newButtons", "null");
            }

            ActionContatiner.StartAnimation(PerformActionContatinerAnimation(newButtons, et));
        }
        /// <summary>
        /// Shows a TimeViewControl above a one-row button set, then raises the notification
        /// permission request; the null-conditional invoke makes that a no-op when nobody
        /// subscribes.
        /// </summary>
        public void RenderTimeInputAction(List<IAppChatAction> actions)
        {
            if (actions == null)
            {
                ErrorHandler.AddKey("actions", "null");
            }
            if (ActionContatiner == null)
            {
                ErrorHandler.AddKey("ActionContatiner", "null");
            }

            var tv = new TimeViewControl(Ctx);
            // The generated id is needed because the buttons are ruled below this control during
            // the swap.
            tv.Build();
            tv.Id = View.GenerateViewId();
            ActionButtonGenerator generator = new ActionButtonGenerator(Ctx, this);
            var newButtons = generator.GetButtons(actions, actions.Count, true, out var r);
            if (newButtons == null)
            {
                ErrorHandler.AddKey("newButtons", "null");
            }
            ActionContatiner.StartAnimation(PerformActionContatinerAnimation(newButtons, tv));
            NeedPermissionRequest?.Invoke(Android.Manifest.Permission.PostNotifications);
        }
        /// <summary>
        /// Replaces the action controls with a rotating hourglass and no buttons.
        /// </summary>
        public void RenderLoadingAction()
        {
            if (ActionContatiner == null)
            {
                ErrorHandler.AddKey("ActionContatiner", "null");
            }

            var emoji = PlaceEmoji();
            // Vertical margins are half of what the container's measured height leaves after the
            // 15dp glyph, so the container keeps about its height: 300 px measured and 45 px for
            // 15dp at density 3 give (300 − 45) / 2 = 127 px each, integer division dropping the
            // half.
            emoji.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            (emoji.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterInParent);
            (emoji.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = (emoji.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = (ActionContatiner.MeasuredHeight - Ctx.GetPxFromDP(15)) / 2;
            // Spins about the view's own center, one full turn per 1000 ms.
            Android.Views.Animations.RotateAnimation animation = new Android.Views.Animations.RotateAnimation(
                0, 360,
                Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            animation.Duration = 1000;
            // Infinite repeats the rotation without end. It stops only when RemoveAllViews clears the
            // emoji's animation.
            animation.RepeatCount = Animation.Infinite;
            emoji.StartAnimation(animation);
            ActionContatiner.StartAnimation(PerformActionContatinerAnimation(emoji, null));
        }

        /// <summary>
        /// Delegates survey parsing and appending to the ChatSource; see AppendSource for the case
        /// where nothing is loaded yet.
        /// </summary>
        public async Task AppendChatActions(App.Helpers.Objects.Survey.CompleteSurvey survey)
        {
            await Source.AppendSource(Ctx, survey);
        }
        public void AddDynamicTextItem(string ftext, string mtext, string name, int order, int nextItem)
        {
            Source.AddDynamicTextItem(Ctx,ftext, mtext, name, order, nextItem);
        }
        public void AddDynamicItem(IChatAction sbca)
        {
            Source.AddDynamicItem(sbca);
        }

        /// <summary>
        /// Reads the answer from the input control the last swap left in the container. The search
        /// order is fixed: text field first, then emotion picker, then time control; with none
        /// present it returns an empty string.
        /// </summary>
        public string GetInputResult()
        {
            var textview = LookForView(typeof(AppCompatEditText), ActionContatiner);
            if (textview != null)
            {
                return (textview as AppCompatEditText).Text;
            }
            var emotionPicker = LookForView(typeof(EmotionPicker), ActionContatiner);
            if (emotionPicker != null)
            {
                var items = (emotionPicker as EmotionPicker).SelectedItems();
                // Selected items are joined with a bare comma and no spaces.
                return string.Join(',', items);
            }
            var time = LookForView(typeof(TimeViewControl), ActionContatiner);
            if (time != null)
            {
                // Hour and minute are not zero-padded, so 9:05 comes back as "9:5".
                return (time as TimeViewControl).Time.Hour.ToString() + ":" + (time as TimeViewControl).Time.Minute.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike the other Render methods, this one empties the container at once, before the
        /// animation runs; the swap at animation end clears it again and puts the picker above the
        /// buttons.
        /// </summary>
        public void ShowEmotions(List<string> emotions, List<IAppChatAction> actions)
        {
            var picker = new EmotionPicker(Ctx);
            picker.Id = View.GenerateViewId();
            picker.Setup(emotions);
            ActionButtonGenerator generator = new ActionButtonGenerator(Ctx, this);
            var newButtons = generator.GetButtons(actions, actions.Count, false, out var r);
            ActionContatiner.RemoveAllViews();
            ActionContatiner.StartAnimation(PerformActionContatinerAnimation(newButtons, picker));
        }

        /// <summary>
        /// Looked up on every access, so it follows the activity's current layout and is null if
        /// that id is absent.
        /// </summary>
        protected RelativeLayout ChatView
        {
            get
            {
                return Ctx.FindViewById<RelativeLayout>(Resource.Id.MainActivity_LinearLayoutC1CLC);
            }
        }

        /// <summary>
        /// The container that every Render method swaps; it is also looked up anew on each access.
        /// </summary>
        protected RelativeLayout ActionContatiner
        {
            get
            {
                return Ctx.FindViewById<RelativeLayout>(Resource.Id.MainActivity_ActionsContainer);
            }
        }

        /// <summary>
        /// Only its minimum height is used, set in the swap handler.
        /// </summary>
        protected RelativeLayout BalancerContainer
        {
            get
            {
                return Ctx.FindViewById<RelativeLayout>(Resource.Id.MainActivity_Balancer);
            }
        }

        /// <summary>
        /// Returns the source's list itself, which is null until the source has been built or a
        /// survey appended.
        /// </summary>
        public List<IChatAction> ChatActions
        {
            get
            {
                return Source.Actions;
            }
        }
        public IChatAction PreviousAction { get; set; }

        /// <summary>
        /// Creates the text field used as firstElement in RenderTextInputAction: full width, 16dp
        /// margins on every side, centered text, background tinted with the regular color.
        /// </summary>
        protected AppCompatEditText CreateTextView()
        {
            AppCompatEditText et = new AppCompatEditText(Ctx);

            et.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            var dm = (int)Ctx.Resources.GetDimension(Resource.Dimension.chat_margin_16dp);
            (et.LayoutParameters as RelativeLayout.LayoutParams).LeftMargin =
                (et.LayoutParameters as RelativeLayout.LayoutParams).RightMargin =
                (et.LayoutParameters as RelativeLayout.LayoutParams).TopMargin =
                (et.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin =
                dm;

            ColorFilter filter = new PorterDuffColorFilter(TextBackgroundHelper.GetRegularDarkOnFrontDuringDayColors(Ctx), PorterDuff.Mode.SrcIn);
            et.Background.SetColorFilter(filter);
            SetTextColor(et, Ctx);
            et.Hint = "Введіть Ваше ім'я";
            et.TextAlignment = TextAlignment.Center;
            et.Id = View.GenerateViewId();
            return et;
        }

        /// <summary>
        /// Picks text and hint color by night mode; each color is resolved against a new theme
        /// created from the activity's resources.
        /// </summary>
        protected void SetTextColor(EditText et, Context ctx)
        {
            if (NightModeHelper.ShouldShowNightMode(ctx))
            {
                et.SetTextColor(Ctx.Resources.GetColor(Resource.Color.dalvetra_textColorDayNormalDefault, Ctx.Resources.NewTheme()));
                et.SetHintTextColor(Ctx.Resources.GetColor(Resource.Color.dalvetra_textColorDayNormalDefault, Ctx.Resources.NewTheme()));
            }
            else
            {
                et.SetTextColor(Ctx.Resources.GetColor(Resource.Color.dalvetra_textColorNightNormalDefault, Ctx.Resources.NewTheme()));
                et.SetHintTextColor(Ctx.Resources.GetColor(Resource.Color.dalvetra_textColorNightNormalDefault, Ctx.Resources.NewTheme()));
            }

        }

        /// <summary>
        /// The text size is given in pixels converted from 15dp, so the glyph scales with screen
        /// density; RenderLoadingAction uses the same 15dp for its centering margins.
        /// </summary>
        protected TextView PlaceEmoji()
        {
            TextView tv = new TextView(Ctx);
            tv.Text = "⏳";
            tv.SetTextSize(Android.Util.ComplexUnitType.Px, Ctx.GetPxFromDP(15));
            return tv;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant whose runtime type equals toCompare
        /// exactly, so subclasses do not match. Each child is checked before its own children are
        /// searched, and null comes back when nothing matches.
        /// </summary>
        protected View LookForView(Type toCompare, ViewGroup root)
        {
            int count = root.ChildCount;
            for (int i = 0; i < count; i++)
            {
                if (root.GetChildAt(i).GetType() == toCompare)
                {
                    return root.GetChildAt(i);
                }
                if (root.GetChildAt(i) is ViewGroup)
                {
                    var found = LookForView(toCompare, (ViewGroup)root.GetChildAt(i));
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only the first child is checked: if it is a TextView, such as the loading hourglass, its
        /// animation is cleared and the view disposed before every child is removed from the group.
        /// </summary>
        protected void RemoveAllViews(ViewGroup view)
        {
            
            if (view.ChildCount > 0)
            {
                if (view.GetChildAt(0) is TextView)
                {
                    (view.GetChildAt(0) as TextView).ClearAnimation();
                    (view.GetChildAt(0) as TextView).Dispose();
                }
            }
            view.RemoveAllViews();
        }

    }
}

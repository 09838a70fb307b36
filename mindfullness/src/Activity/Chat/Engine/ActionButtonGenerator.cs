/*
 * Builds the answer buttons shown under a chat message. Each IAppChatAction becomes a fixed-size
 * MaterialButtonDayNight, and the buttons go into LinearLayouts, either as one full-width column
 * or as rows of two half-width buttons. GetButtons picks the layout from the requested count.
 * Through its out parameter it reports the pixel height the layout should take, computed from the
 * 60dp button height and the default margin rather than measured. Tapping a button disables its
 * siblings, runs the action through a new ChatExecuter that shares the same chat context and
 * activity, then re-enables them.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using App.Background.Work.Helpers;
using App.Background.Work.Views;
using App.Background.Work.Views.Controls;
using mindfullness.src.Activity.Base;
using Google.Android.Material.Button;
using System.Collections.Generic;
using App.Helpers.Objects.ExecutionInterfaces;
using App.Helpers.SharedLogic.Chat;
using Google.Android.Material.Shape;

namespace mindfullness.src.Activity.Chat.Engine
{
    public class ActionButtonGenerator
    {
        DalvetraBaseActivity Controller { get; set; }
        IChatContext Context { get; set; }
        /// <summary>
        /// Button height in pixels, converted once from 60dp; every button gets exactly this height
        /// and every reported height is built from it.
        /// </summary>
        protected int ButtonHeigh { get; set; }
        public ActionButtonGenerator(DalvetraBaseActivity controller, IChatContext context)
        {
            Controller = controller;
            Context = context;
            ButtonHeigh = Controller.GetPxFromDP(60);
        }

        /// <summary>
        /// Counts 1, 3 and 5 always stack full-width buttons in one column. Counts 2 and 4 do so
        /// only when isVertical is true and otherwise use rows of two, and 6 and 7 always use rows
        /// of two. The stacked layouts place every entry of actions, so their number comes from the
        /// list. The paired layouts index actions directly and need at least numberOfButtons
        /// entries. Any other count yields null and a height of 0.
        /// </summary>
        public ViewGroup GetButtons(List<IAppChatAction> actions, int numberOfButtons, bool isVertical, out int heigh) {
            switch (numberOfButtons) {
                case 1:
                    return Place1ButtonIn1Row(actions, out heigh);
                case 2:
                    if (!isVertical) return Place2HorizontalButtons(actions, out heigh);
                    return Place2ButtonsIn1Row(actions, out heigh);
                case 3:
                    return Place3ButtonsIn1Row(actions, out heigh);
                case 4:
                    if (!isVertical) return Place4HorizontalButtons(actions, out heigh);
                    return Place4ButtonsIn1Row(actions, out heigh);
                case 5:
                    return Place5ButtonsIn1Row(actions, out heigh);
                case 6:
                    return Place6HorizontalButtons(actions, out heigh);
                case 7:
                    return Place7HorizontalButtons(actions, out heigh);
                default:
                    heigh = 0;
                    return null;
            }
        }

        /// <summary>
        /// Stacks buttons in a single vertical column, each as wide as the window minus a margin on
        /// both sides. j limits how many actions are used; at its default of 0 the whole list is
        /// placed. For height, the first button adds ButtonHeigh plus two margins and each later
        /// one adds ButtonHeigh plus one margin; with ButtonHeigh 120, margin 16 and three buttons
        /// that is 152 + 136 + 136 = 424.
        /// </summary>
        protected ViewGroup CreateFiniteAmountOfButtonsInRow(List<IAppChatAction> actions, out int heigh, int j = 0) {
            heigh = 0;
            int margin = (int)Controller.Resources.GetDimension(Resource.Dimension.base_default_margin);
            int width = UiStyles.Instance.GetWindowWidth - (margin * 2);
            int count = j > 0 ? j : actions.Count;
            LinearLayout resultingContainer = null;
            for (int i = 0; i < count; i++) {
                // CreateButton always supplies LinearLayout.LayoutParams, so the casts below hold;
                // the side margins inset the button and the top margin spaces it from the one
                // above.
                MaterialButtonDayNight b = CreateButton(actions[i], width);
                (b.LayoutParameters as LinearLayout.LayoutParams).LeftMargin = (b.LayoutParameters as LinearLayout.LayoutParams).RightMargin = margin;
                (b.LayoutParameters as LinearLayout.LayoutParams).TopMargin = margin;
                // The first button creates the column itself; later ones are appended to it in
                // list order.
                if (resultingContainer == null) {
                    resultingContainer = PushViewsToContainer(new List<Android.Views.View>() { b });
                    heigh += ButtonHeigh + (margin * 2);
                }
                else {
                    heigh += ButtonHeigh;
                    heigh += margin;
                    resultingContainer.AddView(b);
                }

            }
            // This bottom padding is the second margin counted for the first button in the height
            // total.
            resultingContainer.SetPadding(0, 0, 0, margin);
            return resultingContainer;
        }

        /// <summary>
        /// The Place…In1Row methods are identical and all delegate with j left at 0, so each one
        /// stacks the whole actions list whatever its name says.
        /// </summary>
        protected ViewGroup Place1ButtonIn1Row(List<IAppChatAction> actions, out int heigh) {
            return CreateFiniteAmountOfButtonsInRow(actions, out heigh);
        }
        protected ViewGroup Place2ButtonsIn1Row(List<IAppChatAction> actions, out int heigh) {
            return CreateFiniteAmountOfButtonsInRow(actions, out heigh);
        }
        protected ViewGroup Place3ButtonsIn1Row(List<IAppChatAction> actions, out int heigh) {
            return CreateFiniteAmountOfButtonsInRow(actions, out heigh);
        }
        protected ViewGroup Place4ButtonsIn1Row(List<IAppChatAction> actions, out int heigh) {
            return CreateFiniteAmountOfButtonsInRow(actions, out heigh);
        }
        protected ViewGroup Place5ButtonsIn1Row(List<IAppChatAction> actions, out int heigh) {
            return CreateFiniteAmountOfButtonsInRow(actions, out heigh);
        }
        protected ViewGroup Place2HorizontalButtons(List<IAppChatAction> actions, out int heigh) {
            // Each button is half the window width minus 1.5 margins, so two buttons plus three
            // margins fill the width; width 1080 and margin 32 give 540 - 48 = 492, and 32 + 492 +
            // 32 + 492 + 32 = 1080.
            float width = UiStyles.Instance.GetWindowWidth / 2 - (Controller.Resources.GetDimension(Resource.Dimension.base_default_margin) * 3f / 2f) ;
            // The height allows one button row plus four margins, while only the top and bottom
            // margins are set on the container below.
            heigh = ButtonHeigh + (int)(Controller.Resources.GetDimension(Resource.Dimension.base_default_margin) * 4f);
            // b holds actions[1] and b1 holds actions[0], but the container receives b1 first, so
            // actions[0] still ends up on the left.
            var b = CreateButton(actions[1], (int)width);
            var b1 = CreateButton(actions[0], (int)width);
            var container = PushButtonsToContainer(b1, b);
            // The container carries RelativeLayout.LayoutParams from PushButtonsToContainer, so
            // its vertical margins are set through that type.
            int margin = (int)Controller.Resources.GetDimension(Resource.Dimension.base_default_margin);
            (container.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = margin;
            (container.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            return container;
        }
        /// <summary>
        /// Two rows of two, stacked vertically. Only the first row gets a top margin and each row
        /// gets a bottom margin, so margins sit above, between and below the rows. The reported
        /// height is two button heights plus six margins, e.g. 2×120 + 6×16 = 336.
        /// </summary>
        protected ViewGroup Place4HorizontalButtons(List<IAppChatAction> actions, out int heigh) {
            float width = UiStyles.Instance.GetWindowWidth / 2 - (Controller.Resources.GetDimension(Resource.Dimension.base_default_margin) * 3f / 2f);
            var margin = (int)Controller.Resources.GetDimension(Resource.Dimension.base_default_margin);
            var b = CreateButton(actions[0], (int)width);
            var b1 = CreateButton(actions[1], (int)width);
            var container = PushButtonsToContainer(b, b1);
            (container.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = margin;
            (container.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            var b2 = CreateButton(actions[2], (int)width);
            var b3 = CreateButton(actions[3], (int)width);
            var container2 = PushButtonsToContainer(b2, b3);
            (container2.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            heigh = ButtonHeigh * 2 + margin * 6;
            return PushViewsToContainer(new List<View>() { container, container2 });
        }
        /// <summary>
        /// Follows the same pattern with a third row; each added row brings one button height and
        /// two margins, giving three heights plus eight margins.
        /// </summary>
        protected ViewGroup Place6HorizontalButtons(List<IAppChatAction> actions, out int heigh) {
            float width = UiStyles.Instance.GetWindowWidth / 2 -(Controller.Resources.GetDimension(Resource.Dimension.base_default_margin) * 3f / 2f);
            var margin = (int)Controller.Resources.GetDimension(Resource.Dimension.base_default_margin);
            var b = CreateButton(actions[0], (int)width);
            var b1 = CreateButton(actions[1], (int)width);
            var container = PushButtonsToContainer(b, b1);
            (container.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = margin;
            (container.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            var b2 = CreateButton(actions[2], (int)width);
            var b3 = CreateButton(actions[3], (int)width);
            var container2 = PushButtonsToContainer(b2, b3);
            (container2.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            var b4 = CreateButton(actions[4], (int)width);
            var b5 = CreateButton(actions[5], (int)width);
            var container3 = PushButtonsToContainer(b4, b5);
            (container3.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            heigh = ButtonHeigh * 3 + margin * 8;
            return PushViewsToContainer(new List<View>() { container, container2, container3 });
        }

        /// <summary>
        /// Places six actions in three paired rows, then actions[6] alone on a final full-width
        /// row.
        /// </summary>
        protected ViewGroup Place7HorizontalButtons(List<IAppChatAction> actions, out int heigh) {
            float width = UiStyles.Instance.GetWindowWidth / 2 - (Controller.Resources.GetDimension(Resource.Dimension.base_default_margin) *3f/2f);
            var margin = (int)Controller.Resources.GetDimension(Resource.Dimension.base_default_margin);
            var b = CreateButton(actions[0], (int)width);
            var b1 = CreateButton(actions[1], (int)width);
            var container = PushButtonsToContainer(b, b1);
            (container.LayoutParameters as RelativeLayout.LayoutParams).TopMargin = margin;
            (container.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            var b2 = CreateButton(actions[2], (int)width);
            var b3 = CreateButton(actions[3], (int)width);
            var container2 = PushButtonsToContainer(b2, b3);
            (container2.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            var b4 = CreateButton(actions[4], (int)width);
            var b5 = CreateButton(actions[5], (int)width);
            var container3 = PushButtonsToContainer(b4, b5);
            (container3.LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = margin;
            // The seventh button is a direct child of the outer column, so it takes its own side
            // and bottom margins instead of sitting in a row container.
            var b6 = CreateButton(actions[6], UiStyles.Instance.GetWindowWidth - (int)(Controller.Resources.GetDimension(Resource.Dimension.base_default_margin) * 2f));
            
            (b6.LayoutParameters as LinearLayout.LayoutParams).BottomMargin = margin;
            (b6.LayoutParameters as LinearLayout.LayoutParams).LeftMargin = (b6.LayoutParameters as LinearLayout.LayoutParams).RightMargin = margin;
            // Four button heights plus ten margins, continuing the two-margins-per-row step of the
            // paired layouts.
            heigh = ButtonHeigh * 4 + margin * 10;
            return PushViewsToContainer(new List<View>() { container, container2, container3, b6 });
        }

        /// <summary>
        /// Turning off caps and zeroing letter spacing, padding and minimum widths lets the label
        /// use the full fixed width. The size is fixed through LinearLayout.LayoutParams, which the
        /// layout methods rely on when they cast the params to set margins. CornerRadius and
        /// StrokeWidth are set as given, without the dp conversion used for the height.
        /// </summary>
        protected MaterialButtonDayNight CreateButton(IAppChatAction action, int width) {
            MaterialButtonDayNight result = new MaterialButtonDayNight(Controller);
            result.SetAllCaps(false);
            result.LetterSpacing = 0;
            result.SetPadding(0,0,0,0);
            result.SetMinimumWidth(0);
            result.SetMinWidth(0);
            result.LayoutParameters = new LinearLayout.LayoutParams(width, ButtonHeigh);
            result.Id = View.GenerateViewId();
            result.Text = action.UserFacingName;
            result.CornerRadius = 5;
            result.StrokeWidth = 1;
            // The lambda captures action, so each button runs its own action.
            result.Click += (a, b) => {
                // Only views directly inside the tapped button's parent are disabled. That is the
                // whole column for stacked layouts but only the tapped row for paired ones. For
                // the lone seventh button, it is the row containers themselves rather than the
                // buttons inside them.
                var count = ((a as MaterialButtonDayNight).Parent as ViewGroup).ChildCount;
                List<View> disabled = new List<View>();
                for (int i = 0; i < count; i++) {
                    var view = ((a as MaterialButtonDayNight).Parent as ViewGroup).GetChildAt(i);
                    view.Enabled = false;
                    disabled.Add(view);
                }
                // Execute returns once the action has run and any next step is queued, so the
                // buttons are re-enabled then, not when a delayed step or an asynchronous action
                // finishes.
                ChatExecuter exc = new ChatExecuter(Context, Controller);
                exc.Execute(action);
                disabled.ForEach(x => x.Enabled = true);
            };
            return result;
        }

        /// <summary>
        /// Lays two buttons side by side in a horizontal LinearLayout with wrap-content
        /// RelativeLayout.LayoutParams. Only the first button gets left and right margins, giving
        /// margin, first, margin, second; callers size the buttons so that one margin's worth of
        /// space is left at the right end.
        /// </summary>
        protected LinearLayout PushButtonsToContainer(MaterialButtonDayNight first, MaterialButtonDayNight second) {
            int margin = (int)Controller.Resources.GetDimension(Resource.Dimension.base_default_margin);
            var container = new LinearLayout(Controller){Orientation = Orientation.Horizontal, LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) };
            (first.LayoutParameters as LinearLayout.LayoutParams).LeftMargin = margin;
            (first.LayoutParameters as LinearLayout.LayoutParams).RightMargin = margin;
            
            container.AddView(first);
            container.AddView(second);
            return container;
        }

        /// <summary>
        /// Stacks the given views vertically in list order inside a wrap-content container whose
        /// params are RelativeLayout.LayoutParams.
        /// </summary>
        protected LinearLayout PushViewsToContainer(List<View> list) {
            LinearLayout resultingContainer = new LinearLayout(Controller);
            resultingContainer.Orientation = Orientation.Vertical;
            resultingContainer.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            foreach (var item in list)
                resultingContainer.AddView(item);
            return resultingContainer;
        }
    }
}

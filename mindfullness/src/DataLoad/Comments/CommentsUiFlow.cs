using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using App.Background.Work.Views.Controls.List;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using mindfullness.src.Adapters;
using mindfullness.src.DataLoad.Interfaces;
using mindfullness.src.Helpers;

namespace mindfullness.src.DataLoad.Comments
{
    /// <summary>
    /// Builds the comments dialog: the count in the title, the comments page by page, and the
    /// field that adds a comment or saves an edited one; the user's own comments can be edited
    /// and deleted. Every change reloads the comments and the count.
    /// </summary>
    public class CommentsUiFlow : mindfullness.src.DataLoad.BaseUiFlow.BaseUiFlow<IDictionary<Type, object>, Android.App.Dialog>,
        IDataEnqueuer, IPageEnqueuer, IMediaStructure
    {
        /// <summary>The server sends comments in pages of ten.</summary>
        const int PageSize = 10;

        public IDataLoadEnqueue Instance { get; set; }
        public IPageLoader Pager { get; set; }
        public long MediaId { get; set; }

        protected EndlessCommentsAdapter Adapter { get; set; }
        protected MeditationComments ActiveComment { get; set; }
        protected Android.App.Dialog Dialog { get; set; }
        protected EndlessList List => Dialog.FindViewById<EndlessList>(Resource.Id.commentsList);
        protected EditText Input => Dialog.FindViewById<EditText>(Resource.Id.commentInput);
        protected Button Send => Dialog.FindViewById<Button>(Resource.Id.btnSendComment);

        public CommentsUiFlow(DalvetraBaseActivity context) : base(context)
        {
        }

        public override void PreliminarySetup(Android.App.Dialog container)
        {
            Dialog = container;
            // The views must exist before the models arrive, so the content is created now.
            container.Create();
            List.Init(Ctx);
        }

        public override void ApplyModel(IDictionary<Type, object> model, Android.App.Dialog container)
        {
            var comments = (model[typeof(CommentsDataLoad)] as List<BaseModel>).Cast<MeditationComments>().ToList();
            var count = (long)model[typeof(CommentsCountDataLoad)];
            Dialog.FindViewById<TextView>(Resource.Id.commentsTitle).Text = string.Format(Ctx.Resources.GetString(Resource.String.comments_title), count);
            Adapter = new EndlessCommentsAdapter(comments, Ctx, LocalUser.Get(Ctx).Id)
            {
                Edit = BeginEdit,
                Delete = DeleteComment
            };
            List.IsPageLoading = false;
            List.RefreshData(Adapter, (int)count);
        }

        public override void ConfigureUserActions(Android.App.Dialog container)
        {
            Send.Click -= Send_Click;
            Send.Click += Send_Click;
            List.RequireNextPage -= List_RequireNextPage;
            List.RequireNextPage += List_RequireNextPage;
            var close = Dialog.FindViewById<ImageButton>(Resource.Id.back_btn);
            close.Click -= Close_Click;
            close.Click += Close_Click;
        }

        public void PageLoaded(IDictionary<Type, object> models)
        {
            if (models.TryGetValue(typeof(CommentsDataLoad), out var page))
            {
                Adapter.Items.AddRange((page as List<BaseModel>).Cast<MeditationComments>());
                Adapter.NotifyDataSetChanged();
            }
            List.IsPageLoading = false;
        }

        private void List_RequireNextPage(long ratio)
        {
            // The next page follows what is already loaded.
            Pager.LoadPage(Adapter.Items.Count / PageSize);
        }

        private void Send_Click(object sender, EventArgs e)
        {
            var text = Input.Text?.Trim();
            if (string.IsNullOrWhiteSpace(text))
                return;

            if (ActiveComment != null)
            {
                ActiveComment.Text = text;
                Instance.Enqueue(new CommentsEditDataLoad(Ctx, Ctx, ActiveComment), true);
            }
            else
            {
                var comment = new MeditationComments { Text = text, MediaId = MediaId, UserId = LocalUser.Get(Ctx).Id };
                Instance.Enqueue(new CommentsSaveDataLoad(Ctx, Ctx, comment), true);
            }
            ActiveComment = null;
            Input.Text = string.Empty;
            Send.SetText(Resource.String.comment_send);
        }

        /// <summary>
        /// The comment's text goes into the field, and the next send saves it instead of adding a
        /// new one.
        /// </summary>
        private void BeginEdit(MeditationComments comment)
        {
            ActiveComment = comment;
            Input.Text = comment.Text;
            Send.SetText(Resource.String.comment_save);
        }

        private void DeleteComment(MeditationComments comment)
        {
            Ctx.ShowLoading();
            MeditationPortal.DeleteComment(res =>
            {
                // Reloading the count reruns every load, which rebuilds the list without it.
                Ctx.ExecuteOnUIThread(() => Instance.Enqueue(new CommentsCountDataLoad(Ctx, Ctx, MediaId), true));
            }, Ctx, comment.Id, (code, res) =>
            {
                Ctx.ExecuteOnUIThread(() =>
                {
                    Ctx.HideLoading();
                    Ctx.HandleBaseError(new Exception("MeditationPortal.DeleteComment Error code " + code), Ctx.Resources.GetString(Resource.String.no_server_connection));
                });
            });
        }

        private void Close_Click(object sender, EventArgs e)
        {
            Dialog.Dismiss();
        }
    }
}

/*
 * Wrap three MeditationPortal comment calls as queued loads: counting the comments of one media
 * item, adding a comment and editing one.
 */
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using Android.Content;

namespace mindfullness.src.DataLoad.Comments
{
	public class CommentsCountDataLoad : BaseLoadData
	{
		private long MediaId { get; set; }

		public CommentsCountDataLoad(Context context, DalvetraBaseActivity view, long mediaid) : base(context, view)
		{
			MediaId = mediaid;
		}

		public override void LoadData()
		{
			// The count is returned in Count, not in Value.
			MeditationPortal.GetCommentsCount((arg) => {
				var result = new DataLoadResult();

				result.Count = arg;

				Succeded(result);
			}, View, MediaId);

		}
	}

	public class CommentsSaveDataLoad : BaseLoadData
	{
		private MeditationComments Comments { get; set; }

		public CommentsSaveDataLoad(Context context, DalvetraBaseActivity view, MeditationComments mc) : base(context, view)
		{
			this.Comments = mc;
		}

		public override void LoadData()
		{
			// Succeeds with an empty result; no error callback is given to the portal call.
			MeditationPortal.AddComment((suc) => {
				var result = new DataLoadResult();

				Succeded(result);

			}, View, this.Comments, null);

		}
	}

	public class CommentsEditDataLoad : BaseLoadData
	{
		private MeditationComments Comments { get; set; }

		public CommentsEditDataLoad(Context context, DalvetraBaseActivity view, MeditationComments p) : base(context, view)
		{
			this.Comments = p;
		}

		public override void LoadData()
		{
			// Like the save load, it succeeds with an empty result and passes no error callback.
			MeditationPortal.EditComment((suc) => {
				var result = new DataLoadResult();

				Succeded(result);

			}, View, this.Comments, null);

		}
	}
	
	}

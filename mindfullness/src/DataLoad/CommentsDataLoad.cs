using App.Background.Work.Views.Base;
using App.Helpers.Objects;
using App.Helpers.Portals;
using mindfullness.src.Activity.Base;
using System.Collections.Generic;

namespace mindfullness.src.DataLoad
{
    /// <summary>
    /// Предоставляет комментарии из апи
    /// </summary>
    /// <seealso cref="mindfullness.src.DataLoad.BaseLoadData" />
    /// <seealso cref="mindfullness.src.DataLoad.ILoadPage" />
    public class CommentsDataLoad : BaseLoadData, ILoadPage
    {
        #region Properties
        /// <summary>
        /// Gets or sets the media identifier.
        /// </summary>
        /// <value>
        /// The media identifier.
        /// </value>
        private long MediaId { get; set; }
        #endregion

        #region EVENTS
        /// <summary>
        /// Occurs when [page loaded].
        /// </summary>
        public event ILoadData.LoadSucceded PageLoaded;
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="CommentsDataLoad" /> class.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <param name="view">The view.</param>
        /// <param name="mediaId">The media identifier.</param>
        public CommentsDataLoad(Android.Content.Context ctx, DalvetraBaseActivity view, long mediaId) : base(ctx, view)
        {
            MediaId = mediaId;
        }
        #endregion

        #region Public
        /// <summary>
        /// Загрузить данные. Вызывать в производном классе.
        /// </summary>
        public override void LoadData()
        {
            // Page 0 is the initial load, and it reports through LoadFinished via Succeded.
            MakeCall(0);
        }

        /// <summary>
        /// Loads the page.
        /// </summary>
        /// <param name="page">The page.</param>
        public void LoadPage(long page)
        {
            // Passing 0 here behaves like LoadData and raises LoadFinished, not PageLoaded.
            MakeCall(page);
        }


        #endregion
        #region Private
        /// <summary>
        /// Makes the call.
        /// </summary>
        /// <param name="page">The page.</param>
        private void MakeCall(long page)
        {
            MeditationPortal.GetCommentsList((arg) =>
            {
                var list = new List<BaseModel>();

                // The comment entries are copied one by one into a list of BaseModel for
                // DataLoadResult.
                foreach (var comm in arg)
                {
                    list.Add(comm);
                }

                // Only page 0 goes through Succeded. Later pages raise PageLoaded instead.
                if (page == 0)
                {
                    Succeded(new DataLoadResult { List = list });
                }
                else
                {
                    // Pages after the first are dropped when no one is subscribed to PageLoaded.
                    if (PageLoaded != null)
                    {
                        
                        var dr = new DataLoadResult { List = list };
                        // The loader type is stamped here by hand, because this path does not go
                        // through Succeded.
                        dr.LoaderType = GetType();
                        // Unlike the page-0 path, PageLoaded is raised on the UI thread.
                        View.ExecuteOnUIThread(() =>
                        {
                            PageLoaded.Invoke(dr);
                        });
                    }
                }
              
            }, View, MediaId, (int)page);
        }

        #endregion
    }
}

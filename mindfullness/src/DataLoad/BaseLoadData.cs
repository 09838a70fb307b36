using Android.Content;
using App.Background.Work.Views.Base;
using mindfullness.src.Activity.Base;
using System;
using System.Text;

namespace mindfullness.src.DataLoad
{
    /// <summary>
    /// Базовый класс для всех загрузчиков данных
    /// </summary>
    public class BaseLoadData : ILoadData
    {
      
        protected global::Android.Content.Context Ctx { get; set; }

    
        protected global::mindfullness.src.Activity.Base.DalvetraBaseActivity View { get; set; }
       
 
        public event ILoadData.LoadSucceded LoadFinished;

        /// <summary>
        /// Класс
        /// </summary>
        /// <param name="context"></param>
        /// <param name="view"></param>
        public BaseLoadData(Context context, DalvetraBaseActivity view)
        {
            Ctx = context;
            View = view;
        }

        /// <summary>
        /// Загрузить данные. Вызывать в производном классе.
        /// </summary>
        public virtual void LoadData()
        {

        }

        /// <summary>
        /// Успешное завершение.
        /// </summary>
        /// <param name="result"></param>
        public virtual void Succeded(DataLoadResult result)
        {
            // With no subscriber, nothing is stamped and nothing is raised.
            if (LoadFinished != null)
            {
                // The result is stamped with the concrete loader type, so subscribers can tell
                // which loader finished.
                result.LoaderType = GetType();
                LoadFinished.Invoke(result);
            }             
        }

    
        public virtual void Failed(Exception ex)
        {
            // Error handling touches the UI, so it is posted to the UI thread of the owning
            // activity.
            View.ExecuteOnUIThread(() =>
            {
                // The message takes the place of the loading screen, which nothing else would hide.
                View.HideLoading();
                View.HandleBaseError(ex, Ctx.Resources.GetString(Resource.String.no_server_connection));
            });
        }

    }
}

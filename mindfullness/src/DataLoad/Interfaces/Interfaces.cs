using System;
using System.Collections.Generic;

namespace mindfullness.src.DataLoad.Interfaces
{
    /// <summary>
    /// A loader that runs only when enqueued; CallBack gets its one result.
    /// </summary>
    public interface IEnqueryLoadData
    {
        Action<DataLoadResult> CallBack { get; set; }
    }

    public interface IDataLoadEnqueue
    {
        void Enqueue(ILoadData loadData, bool refreshOnSuccess);
        void Enqueue(Type loaderType, Action<DataLoadResult> callBack);
        void Enqueue(ILoadData loadData, Action<DataLoadResult> callBack);
    }

    /// <summary>
    /// A UI flow that enqueues loads through the context it is registered with.
    /// </summary>
    public interface IDataEnqueuer
    {
        IDataLoadEnqueue Instance { get; set; }
    }

    public interface IPageLoader
    {
        void LoadPage(long page);
    }

    public interface IPageEnqueuer
    {
        IPageLoader Pager { get; set; }
        void PageLoaded(IDictionary<Type, object> models);
    }

    public interface IMediaStructure
    {
        long MediaId { get; set; }
    }

    /// <summary>
    /// Builds a screen from the loaded models: setup before loading, the models once all loaders
    /// reported, then the user actions.
    /// </summary>
    public interface IUiFlow<TM, TC>
    {
        void PreliminarySetup(TC container);
        void ApplyModel(TM model, TC container);
        void ConfigureUserActions(TC container);
    }
}

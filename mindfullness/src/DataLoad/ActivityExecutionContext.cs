/*
 * Runs a page's data loading and UI build. Loaders and UI flows are registered first, each keyed
 * by its runtime type. Execute does each flow's preliminary setup on the calling thread, then
 * starts every loader that is not an IEnqueryLoadData on a worker thread. Each result is stored in
 * DataModels under its LoaderType. Once there is one entry per such loader, the flows are given
 * the models on the UI thread and the loading indicator is hidden. Enqueued loaders and the pager
 * run outside that batch and report through callbacks or the paging flow.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Helpers.Objects;
using mindfullness.src.Activity.Base;
using mindfullness.src.DataLoad.BaseUiFlow;
using mindfullness.src.DataLoad.Interfaces;

namespace mindfullness.src.DataLoad
{
    public class ActivityExecutionContext<C> : IMediaStructure, IDataLoadEnqueue, IPageLoader
    {
        public event DataLoadFinishedDelegate DataLoadComplete = null;
        public event UiReady UiBuildCompleted = null;
        protected Dictionary<Type, ILoadData> DataLoad { get; set; }
        protected Dictionary<Type, IUiFlow<IDictionary<Type, object>, C>> UiFlow { get; set; }
        protected ILoadPage PagerLoader { get; set; }
        /// <summary>
        /// Holds at most one entry per LoaderType, so its size doubles as the count of batch
        /// loaders that have finished.
        /// </summary>
        protected ConcurrentDictionary<Type, object> DataModels { get; set; }
        protected DalvetraBaseActivity Activity { get; set; }
        protected C Container { get; set; }
        /// <summary>
        /// Copied into flows only when they are registered, so set it before calling
        /// RegisterUiFlow.
        /// </summary>
        public long MediaId { get ; set ; }

        public ActivityExecutionContext(C container, DalvetraBaseActivity activity)
        {
            DataLoad = new Dictionary<Type, ILoadData>();
            UiFlow = new Dictionary<Type, IUiFlow<IDictionary<Type, object>, C>>();
            DataModels = new ConcurrentDictionary<Type, object>();
            Container = container;
            Activity = activity;
            // Because the context subscribes its own handler here, the null check in
            // DataLoadSuccess always passes unless this handler is removed.
            DataLoadComplete += ActivityExecutionContext_DataLoadComplete;
        }

        private void ActivityExecutionContext_DataLoadComplete()
        {
            // DataLoadSuccess is raised from loader threads, so applying models, wiring user
            // actions and hiding the indicator are marshalled to the UI thread.
            Activity.RunOnUiThreadSafe(() =>
            {
                foreach (var item in UiFlow)
                {
                    item.Value.ApplyModel(DataModels, Container);
                    item.Value.ConfigureUserActions(Container);
                }
                if (UiBuildCompleted != null)
                    UiBuildCompleted();
                Activity.HideLoading();
            });
        }

        public void RegisterDataLoad(ILoadData dataload)
        {
            // Dictionary.Add throws ArgumentException if a loader of the same type is already
            // registered.
            DataLoad.Add(dataload.GetType(), dataload);
        }

        /// <summary>
        /// The flow must implement IDataEnqueuer, because the `as` cast yields null otherwise and
        /// setting Instance throws NullReferenceException. A second flow of the same type throws
        /// from Add.
        /// </summary>
        public void RegisterUiFlow(IUiFlow<IDictionary<Type, object>, C> uiFlow)
        {
            (uiFlow as IDataEnqueuer).Instance = this;
            if (uiFlow is IMediaStructure)
                (uiFlow as IMediaStructure).MediaId = MediaId;

            if (uiFlow is IPageEnqueuer)
                (uiFlow as IPageEnqueuer).Pager = this;

            UiFlow.Add(uiFlow.GetType(), uiFlow);
        }

        public void RegisterPager(ILoadPage dataload)
        {
            PagerLoader = dataload;
        }

        public void Execute()
        {
            Activity.ShowLoading();
            foreach (var item in UiFlow)
                item.Value.PreliminarySetup(Container);

            // PreliminarySetup has already run synchronously above, so it finishes before any
            // loader can report.
            Task.Run(() =>
            {
                ExecuteDataLoad();
            });
        }

        public void Enqueue(ILoadData loadData, bool refreshOnSuccess)
        {
            Activity.ShowLoading();
            // Each call adds another handler that ignores the result. With refreshOnSuccess it
            // clears every model and reruns the whole batch, which rebuilds the UI when it
            // completes.
            loadData.LoadFinished += (DataLoadResult result) =>
            {
                if (refreshOnSuccess)
                {
                    DataModels.Clear();
                    ExecuteDataLoad();
                }
            };
            loadData.LoadData();
        }

        public void Enqueue(Type loaderType, Action<DataLoadResult> callBack)
        {
            Activity.ShowLoading();
            // First throws InvalidOperationException if no loader of that type is registered. The
            // loader must also implement IEnqueryLoadData, or setting CallBack fails.
            var dataLoader = DataLoad.Where(dl => dl.Key == loaderType).First().Value;
            (dataLoader as IEnqueryLoadData).CallBack = callBack;
            // Removing before adding keeps exactly one EnquerySuccess subscription however often
            // the loader is enqueued.
            dataLoader.LoadFinished -= EnquerySuccess;
            dataLoader.LoadFinished += EnquerySuccess;
            dataLoader.LoadData();
        }

        public void Enqueue(ILoadData loadData, Action<DataLoadResult> callBack)
        {
            // With a null callback the loader just runs. It is not registered or subscribed, and
            // the loading indicator is not shown.
            if (callBack != null)
            {
                Activity.ShowLoading();
                (loadData as IEnqueryLoadData).CallBack = callBack;

                var loaderType = loadData.GetType();
                // Replaces any earlier loader of the same type, so EnquerySuccess finds this
                // instance when it looks up result.LoaderType.
                if (DataLoad.ContainsKey(loaderType))
                    DataLoad.Remove(loaderType);
                try
                {
                    DataLoad.Add(loaderType, loadData);
                }
                catch (ArgumentException)
                {
                    DataLoad.Remove(loaderType);
                    DataLoad.Add(loaderType, loadData);
                }
                loadData.LoadFinished -= EnquerySuccess;
                loadData.LoadFinished += EnquerySuccess;
            }
            loadData.LoadData();
        }

        private void EnquerySuccess(DataLoadResult result)
        {
            // Relies on result.LoaderType matching the key the loader was registered under. The
            // callback fires once, then it is cleared and the handler unsubscribed.
            var dataLoader = DataLoad.Where(dl => dl.Key == result.LoaderType).First().Value;
            (dataLoader as IEnqueryLoadData).CallBack?.Invoke(result);
            dataLoader.LoadFinished -= EnquerySuccess;
            (dataLoader as IEnqueryLoadData).CallBack = null;
        }

        public void LoadPage(long page)
        {
            // Same remove-then-add pattern as the enqueue paths, so repeated page requests do not
            // stack handlers.
            PagerLoader.PageLoaded -= PagerLoader_Success;
            PagerLoader.PageLoaded += PagerLoader_Success;
            PagerLoader.LoadPage(page);
        }

        protected void ExecuteDataLoad()
        {
            // Enquery loaders are left out here and run only through Enqueue.
            foreach (var item in DataLoad.Where(dl => !(dl.Value is IEnqueryLoadData)))
            {
                item.Value.LoadFinished -= DataLoadSuccess;
                item.Value.LoadFinished += DataLoadSuccess;
                item.Value.LoadData();
            }
        }

        private void DataLoadSuccess(DataLoadResult result)
        {
            // Loaders finish on worker threads: storing and counting under one lock lets only the
            // last of them see the full count.
            lock (DataModels)
            {
                ParseResult(result);

                // Example: with three batch loaders, completion fires when the third distinct
                // LoaderType is stored. A repeat result from one loader overwrites its entry and
                // does not advance the count.
                if (DataLoad.Where(dl => !(dl.Value is IEnqueryLoadData)).Count() == DataModels.Count
                    && DataLoadComplete != null)
                {
                    DataLoadComplete();
                }
            }
        }

        private void ParseResult(DataLoadResult result)
        {
            // All four fields share the key LoaderType, so the last one set wins. A result with
            // both List and Count = 5 leaves 5 in the map. A failed AddValue is tried once more.
            if (result.List != null && !AddValue(result.LoaderType, result.List))
            {
                AddValue(result.LoaderType, result.List);
            }
            if (result.Count >= 0 && !AddValue(result.LoaderType, result.Count))
            {
                AddValue(result.LoaderType, result.Count);
            }
            if (result.Single != null && !AddValue(result.LoaderType, result.Single))
            {
                AddValue(result.LoaderType, result.Single);
            }
            if (result.Value != null && !AddValue(result.LoaderType, result.Value))
            {
                AddValue(result.LoaderType, result.Value);
            }
        }

        /// <summary>
        /// An existing key is removed with up to seven attempts, then re-added with up to seven
        /// more. It returns false if either step never succeeds.
        /// </summary>
        private bool AddValue(Type key, object value)
        {
            int retryCount = 0;
            int addRetryCount = 0;
            bool result = false;
            bool addResult = false;
            if (DataModels.ContainsKey(key))
            {
                result = DataModels.TryRemove(key, out _);
                while (retryCount < 6 && !result)
                {
                    result = DataModels.TryRemove(key, out _);
                    retryCount++;
                }
                if (result)
                {
                    addResult = DataModels.TryAdd(key, value);
                    while (addRetryCount < 6 && !addResult)
                    {
                        addResult = DataModels.TryAdd(key, value);
                        addRetryCount++;
                    }
                }
                if (!result || !addResult)
                {
                    return false;
                }
                return true;
            }
            addResult = DataModels.TryAdd(key, value);
            while (addRetryCount < 6 && !addResult)
            {
                addResult = DataModels.TryAdd(key, value);
                addRetryCount++;
            }
            return addResult;
        }

        private void PagerLoader_Success(DataLoadResult result)
        {
            // Clearing discards the models from the initial load, so the first IPageEnqueuer flow
            // receives only this page's result.
            DataModels.Clear();
            ParseResult(result);
            (UiFlow.Where(uf => uf.Value is IPageEnqueuer).First().Value as IPageEnqueuer)
                            .PageLoaded(DataModels);
        }
    }

    public class DataLoadResult
    {
        public DataLoadResult()
        {
            // -1 marks Count as unset, and ParseResult stores Count only when it is 0 or more.
            Count = -1;
        }

        public bool IsError { get; set; }
        public Exception Error { get; set; }
        public List<BaseModel> List { get; set; }
        public BaseModel Single { get; set; }
        public long Count { get; set; }
        public object Value { get; set; }
        public Type LoaderType { get; set; }
    }

}

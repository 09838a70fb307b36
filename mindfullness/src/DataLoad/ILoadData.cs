namespace mindfullness.src.DataLoad
{
    /// <summary>
    /// A loader: LoadData fetches and reports the result through LoadFinished.
    /// </summary>
    public interface ILoadData
    {
        delegate void LoadSucceded(DataLoadResult result);

        event LoadSucceded LoadFinished;

        void LoadData();
    }

    /// <summary>
    /// A loader that also fetches by page.
    /// </summary>
    public interface ILoadPage
    {
        event ILoadData.LoadSucceded PageLoaded;

        void LoadPage(long page);
    }

    public delegate void DataLoadFinishedDelegate();

    public delegate void UiReady();
}

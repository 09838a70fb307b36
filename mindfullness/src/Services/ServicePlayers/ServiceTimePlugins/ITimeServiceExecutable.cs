namespace mindfullness.src.Services.ServicePlayers.ServiceTimePlugins
{
    /// <summary>
    /// A plugin the playback service runs on every timer tick: Execute runs only while
    /// ShouldExecute holds; Reset lets it run again for a replay.
    /// </summary>
    public interface ITimeServiceExecutable
    {
        bool ShouldExecute { get; }

        void Execute();

        void Reset();
    }
}

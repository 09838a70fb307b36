namespace mindfullness.src.BroadcaseReceivers
{
    /// <summary>
    /// What the playback receivers report: seconds left, readiness, the playing state, the id of
    /// the finished media and a failed service.
    /// </summary>
    public delegate void TimeChanged(int time);

    public delegate void PlayerReady(string time);

    public delegate void PlayPause(bool isPlaying);

    public delegate void PlayFinished(long mediaId);

    public delegate void MediaServiceFailed();
}

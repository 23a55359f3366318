namespace SolriVex.Indexing
{
    /// <summary>
    /// The states an <see cref="IndexingJob"/> goes through, from Created to Stopped.
    /// </summary>
    public enum IndexingJobStatus
    {
        Created,
        Starting,
        Connecting,
        Idle,
        Indexing,
        Paused,
        Stopped
    }
}

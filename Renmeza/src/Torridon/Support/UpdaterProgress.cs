namespace Renmeza.Support.Progress
{
    /// <summary>
    /// The updater's running progress: workers add to it, and whoever
    /// shows the progress reads Progress.
    /// </summary>
    public static class UpdaterProgress
    {
        private static readonly object mLock = new object();

        public static double Progress { get; private set; }

        public static void SlaveWorkerProgressIncrement(double Amount)
        {
            lock (mLock)
            {
                Progress += Amount;
            }
        }
    }
}

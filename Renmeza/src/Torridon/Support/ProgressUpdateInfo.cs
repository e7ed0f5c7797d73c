namespace Renmeza.Support.Progress
{
    /// <summary>
    /// Progress of a long task: work done against a total that its creator sets, read as a
    /// percentage, and a flag that asks the task to stop.
    /// </summary>
    public class ProgressUpdateInfo
    {
        public ProgressUpdateInfo(double Total)
        {
            this.Total = Total;
        }

        public double Total { get; private set; }

        public double Done { get; private set; }

        public bool Abort { get; set; }

        public void AddProgress(double Amount)
        {
            Done += Amount;
        }

        /// <summary>
        /// Work done as a percentage of the total, never above 100.
        /// </summary>
        public double Percentage
        {
            get { return Total <= 0 ? 0 : System.Math.Min(100.0, Done * 100.0 / Total); }
        }
    }
}

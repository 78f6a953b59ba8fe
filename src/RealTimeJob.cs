namespace MelvaTia
{
    /// <summary>
    /// A job that JobManager runs every Interval milliseconds while it is Enabled.
    /// </summary>
    public class RealTimeJob
    {
        private bool enabled = true;
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        // 运行间隔，单位毫秒；0 表示不运行
        private int interval = 0;
        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public virtual void run()
        {
        }
    }
}

namespace MelvaTia
{
    /// <summary>
    /// A job that prepares itself, then runs on JobManager until Stop.
    /// </summary>
    public class BackgroundTask : RealTimeJob
    {
        /// 准备运行，成功返回 true
        public virtual bool prepare()
        {
            return true;
        }

        public void Start()
        {
            if (prepare())
            {
                JobManager.GetInstance().AddJob(this);
                JobManager.GetInstance().Start();
            }
        }

        // JobManager stops itself when its last job is removed.
        public virtual void Stop()
        {
            JobManager.GetInstance().RemoveJob(this);
        }
    }
}

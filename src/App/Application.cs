using System;

namespace MelvaTia.App
{
    /// <summary>
    /// Program-wide exit notice: Quit raises Exit so running parts (JobManager, SCPIDriver) stop.
    /// </summary>
    public class Application
    {
        public delegate void ExitEvent(object sender, EventArgs args);

        public static event ExitEvent Exit;

        public static void Quit()
        {
            ExitEvent handler = Exit;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}

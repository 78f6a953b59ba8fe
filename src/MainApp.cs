/*
 * Starts the Windows Forms application. It configures log4net, applies visual styles and a
 * DevExpress skin, runs MainForm's message loop, then calls App.Application.Quit.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using log4net;
using MelvaTia;
namespace MelvaTia
{
    static class MainApp
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Configuration runs before either try, so a failure here reaches neither handler.
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(System.IO.Path.Combine(Application.StartupPath, "log4net.config")));
            try
            {
                Console.WriteLine("BrareTec Starting ......");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                DevExpress.Skins.SkinManager.EnableFormSkins();
                DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle("Office 2007 Blue");
                try
                {
                    Application.Run(new MainForm());
                    // Quit runs only after Run returns normally; if the form throws, Quit is
                    // skipped and the error is shown and logged instead.
                    MelvaTia.App.Application.Quit();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    logger.Error(ex);
                }
            }

            catch (Exception ex)
            {
              
                // Errors from the visual style or skin setup are only shown, not logged.
                MessageBox.Show(ex.Message);
               
            }

        }

    }
}

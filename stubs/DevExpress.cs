// Stand-in for DevExpress, which no package registry here serves: the few calls the program makes,
// over plain WinForms. There are no skins without DevExpress, so the skin calls do nothing.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraMessageBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }
    }
}

namespace DevExpress.Skins
{
    public class SkinManager
    {
        public static void EnableFormSkins()
        {
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        private static UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel();
        public static UserLookAndFeel Default
        {
            get { return defaultLookAndFeel; }
        }

        public void SetSkinStyle(string skinName)
        {
        }
    }
}

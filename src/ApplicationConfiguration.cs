/*
 * Turns on WinForms visual styles and GDI-based text rendering; it must run before any window is
 * created.
 */
using System.Windows.Forms;

namespace ralnoRel
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}

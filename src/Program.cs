using System;
using System.Diagnostics;
using System.Windows.Forms;
namespace ralnoRel
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            //check for duplicate instance
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                // A second process with this executable's name ends itself here, before any window
                // opens. The name check also counts copies started from another folder.
                Process.GetCurrentProcess().Kill();
                return;
            }
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // The message loop, and so the application, lasts as long as this form stays open.
            Application.Run(new Frmbackground());
        }
    }
}

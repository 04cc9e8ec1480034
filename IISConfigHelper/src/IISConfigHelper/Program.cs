/*
 * Starts the Windows Forms application: it optionally shows a blocking message box so a debugger
 * can attach, then runs MainForm and keeps it in a static field that other classes use for
 * UI-thread calls.
 */
using System;
using System.Windows.Forms;

namespace IISConfigHelper
{
    internal static class Program
    {
        public static Form MainForm => _mainForm;
        private static Form _mainForm = null;

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (CustomAppSettings.ShowDialog)
                MessageBox.Show("Waiting for debugger...");

            _mainForm = new MainForm();
            Application.Run(_mainForm);
        }
    }
}

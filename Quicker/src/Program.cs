/*
 * Starts the Windows Forms app by constructing FormMain and then running a message loop that is
 * not tied to any form.
 */
using System;
using System.Windows.Forms;

namespace Quicker
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            new FormMain();
            // With no form passed in, this loop keeps running until Application.Exit or ExitThread
            // is called.
            Application.Run();
        }
    }
}

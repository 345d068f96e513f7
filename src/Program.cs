/*
 * Starts the program by running the main window's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace OutlookExport_new
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Main_window());
        }
    }
}

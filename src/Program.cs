/*
 * Starts a Windows Forms message loop on one Form1 window built from the first three command-line
 * arguments; fewer arguments throw.
 */
using System;
using System.Windows.Forms;

namespace Updater
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1(args[0], args[1], args[2]));
        }
    }
}

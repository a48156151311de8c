/*
 * Entry point: runs the Main form on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace ServerWatcher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Main());
        }
    }
}

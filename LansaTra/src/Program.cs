/*
 * Entry point: it turns on visual styles and runs the Main form on an STA thread until that form
 * closes.
 */
using System;
using System.Windows.Forms;

namespace LansaTra
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }
    }
}

/*
 * Turns on visual styles and GDI text rendering, then runs Main_Form until its window closes.
 */
using System;
using System.Windows.Forms;

namespace ADF5902
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main_Form());
        }
    }
}

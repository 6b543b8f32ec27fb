/*
 * Starts the message loop with FormStep1 as the main form; the program ends when that loop ends.
 */
using System;
using System.Windows.Forms;

namespace UpgradeTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormStep1());
        }
    }
}

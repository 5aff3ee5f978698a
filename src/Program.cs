/*
 * Enables visual styles and runs the MistralAktualizator window as the application's main form.
 */
using System;
using System.Windows.Forms;

namespace MistralAktualizator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MistralAktualizator());
        }
    }
}

using System;
using System.Windows.Forms;

namespace ZenriVel.PixelEditor
{
    static class Program
    {
        /// <summary>
        /// Windows Forms file dialogs require a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new FormWelcome());
        }
    }
}

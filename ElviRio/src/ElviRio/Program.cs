using System;
using System.Windows.Forms;

namespace ElviRio
{
    static class Program
    {
        /// <summary>
        /// The form writes the report named by the command line while it loads, then closes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

/*
 * Starts the packing tool's form on a single-threaded apartment thread, with visual styles turned
 * on before any control exists.
 */
using System;
using System.Windows.Forms;

namespace Belvotra.IxveLin.Update
{
    static class Program
    {
        /// <summary>
        /// 升级包压缩工具的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FileCompress());
        }
    }
}

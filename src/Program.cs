/*
 * Acts as a launcher and updater for the IxveLin application. Main first looks for another copy of
 * this same executable; if one is running, it brings that window forward and exits. Otherwise it
 * kills IxveLinPlatform.exe running from the startup folder and waits a second. It then lets
 * CheckCompleted apply a finished update package from the Update subfolder, starts IxveLin 2.0.exe
 * and exits. If no update is marked complete, or applying it fails, it runs the CyreRia form with
 * the original arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace Belvotra.IxveLin.Update
{
    static class Program
    {
        const int SW_SHOWNOACTIVATE = 4;
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // A non-null result means another copy from the same path is running, so this copy
            // only surfaces it and ends without touching the platform or update files.
            Process instance = RunningInstance();
            if (instance != null)
            {
                try
                {
                    HandleRunningInstance(instance);
                }
                catch (Exception)
                {
                    
                }
            }
            else
            {
                // The platform is stopped first so that extraction can overwrite its files, and
                // the one-second pause gives the killed processes time to exit.
                KillPlatformInstance();
                System.Threading.Thread.Sleep(1000);

                try
                {
                    if (CheckCompleted())
                    {
                        string path = Application.StartupPath + @"\IxveLin 2.0.exe";
                        // Only the first four arguments are forwarded, joined by single spaces:
                        // for args a b c d e the command line is "a b c d". With fewer than four,
                        // the app starts with no arguments.
                        if (args.Length >= 4)
                        {
                            string s = string.Format("{0} {1} {2} {3}", args[0], args[1], args[2], args[3]);
                            Process.Start(path,s);
                        }
                        else
                        {
                            Process.Start(path);
                        }
                       
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // An exception here, such as from deleting the marker or starting the app, is
                    // shown, and the CyreRia form then runs as if no update were complete.
                    MessageBox.Show(ex.Message);
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new CyreRia(args));
            }
        }

        /// <summary>
        /// Returns false when the Completed marker is absent or extraction throws. CyreRiaFile.zip
        /// is preferred, and CyreRiaFile_zip.bmp is used as the archive only when the zip is
        /// missing. With neither present, the marker is deleted and true is returned without
        /// extracting.
        /// </summary>
        private static bool CheckCompleted()
        {
            string fn = "Completed";
            string name = "CyreRiaFile.zip";
            string eName = "CyreRiaFile_zip.bmp";
            string path = Application.StartupPath + @"\Update\";
            if(!File.Exists(path+fn)) return false;
            if (!File.Exists(path + name))
            {
                if (!File.Exists(path + eName))
                {
                    File.Delete(path + fn);
                    return true;
                }
                else
                {
                    name = eName;
                }
            }
            try
            {
                // The package and marker are deleted only after a successful unzip into the
                // startup folder, so a failed extraction leaves both for the next start to retry.
                FileCompression.UnZipFile(path + name, Application.StartupPath);
                File.Delete(path+name);
                File.Delete(path + fn);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Matches by process name, then by full executable path, so a same-named program in
        /// another folder is not treated as a running instance. Returns the first match, or null.
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //遍历与当前进程名称相同的进程列表
            foreach (Process process in processes)
            {
                //如果实例已经存在则忽略当前进程  
                if (process.Id != current.Id)
                {
                    //保证要打开的进程同已经存在的进程来自同一文件路径
                    if (process.MainModule.FileName == current.MainModule.FileName)
                    {
                        //返回已经存在的进程  
                        return process;
                    }
                }
            }
            return null;
        }
        public static void HandleRunningInstance(Process instance)
        {
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNOACTIVATE);
            SetForegroundWindow(instance.MainWindowHandle);
        }

        public static void KillPlatformInstance()
        {
            try
            {
                List<Process> lstP = new List<Process>();
                // Several name forms are queried; only processes whose executable is
                // IxveLinPlatform.exe in the startup folder are killed. Any failure, such as an
                // inaccessible MainModule, stops the loop silently.
                lstP.AddRange(Process.GetProcessesByName("IxveLinPlatform.exe *32"));
                lstP.AddRange(Process.GetProcessesByName("IxveLinPlatform.exe"));
                lstP.AddRange(Process.GetProcessesByName("IxveLinPlatform"));
                string path = Application.StartupPath + @"\IxveLinPlatform.exe";
                foreach(Process p in lstP)
                {
                    if (p.MainModule.FileName == path) p.Kill();
                }
            }
            catch (Exception)
            {

            }
        }
    }
}

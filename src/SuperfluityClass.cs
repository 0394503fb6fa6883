/*
 * Extension helpers for starting actions on background threads and running actions on a form's UI
 * thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Belvotra.IxveLin.Update
{
    public static class SuperfluityClass
    {

        /// <summary>
        /// Background threads do not keep the process alive after the last foreground thread ends.
        /// </summary>
        public static Thread RunThread(this Action act)
        {
            Thread thread = new Thread(new ThreadStart(act));
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runs the delegate on the thread pool and calls callBack when it ends.
        /// </summary>
        public static void RunThread(this Action act,AsyncCallback callBack)
        {
            act.BeginInvoke(callBack,null);
        }

        public static void InvokeRun(this Action act, Form form)
        {
            try
            {
                if (form.InvokeRequired)
                {
                    // Waits for the window handle for up to 8 pauses of 10 ms, about 80 ms. If the
                    // handle never appears, it returns without running act.
                    int i = 8;
                    while (!form.IsHandleCreated)
                    {
                        i--;
                        if (i < 0) 
                            return;
                        Thread.Sleep(10);
                    }
                    // Invoke blocks the calling thread until act finishes on the UI thread.
                    form.Invoke(act);

                }
                else
                    act();
            }
            catch
            {
                // Errors are only written to the console, and the caller is not told.
                Console.WriteLine("InvokeRun error!");
            }

        }

    }
}

/*
 * Trims the process working set through the Win32 SetProcessWorkingSetSize call, either once on a
 * background task or repeatedly in an endless loop that first forces a full garbage collection.
 */
using System.Diagnostics;

namespace RennoRen.Helper;

public class MemoryCracker
{
        //每隔一段时间将程序恢复默认内存

       
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        private static extern bool SetProcessWorkingSetSize(IntPtr proc, IntPtr min, IntPtr max);


        private void FlushMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
  

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to remove as many pages as it can from
                // the working set; they page back in when used.
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
            
        }


        /// <summary>
        /// 强制收缩
        /// </summary>
    public static void ForceShrinkWsSize()
    {
        Task.Factory.StartNew(() =>
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }

        });

    }
        /// <summary>
        /// sleepSpan is in seconds, defaulting to 50; the loop never ends and swallows every
        /// exception, so one failed pass does not stop it.
        /// </summary>
        public void Cracker(int sleepSpan = 50)
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        FlushMemory();
                        Thread.Sleep(TimeSpan.FromSeconds(sleepSpan));
                    }
                    catch { }
                }
            });
        }
}

/*
 * Polls for ID cards on a foreground thread. Each pass builds a new reader, chosen by IDCardType,
 * and copies this manager's ReadCardCompleted and OnError handlers onto it. It then calls
 * ReadCard, sends any exception message to OnError and sleeps 500 ms. The loop has no exit
 * condition, so it ends only when Dispose aborts the thread.
 */
using System;
using System.Windows.Threading;
using System.Threading;

namespace DRALETRA.WPFPlatform.Tools.IDCard
{
    public class IDCardManager : IDisposable
    {
        private Thread thread;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        static extern IntPtr GetForegroundWindow();

        private DispatcherTimer IDCardTimer;

        public int IDCardType { get; set; }

        public event Action<ReadCardCompletedEventArgs> ReadCardCompleted;

        public event Action<string> OnError;

        public void Run()
        {
            thread = new Thread(() =>
            {
                this.ReadIDCode(null, null);
            });
            // A foreground thread keeps the process alive after the UI closes until Dispose aborts
            // it.
            thread.IsBackground = false;
            thread.Start();
        }
        private void ReadIDCode(object sender, EventArgs e)
        {
            while (true)
            {
                try
                {
                    // A fresh reader on every pass means a change to IDCardType or to the
                    // subscribed handlers takes effect from the next pass. The filter lets
                    // ThreadAbortException through so that Dispose can end the loop.
                    IIDCard idCard = GetIDCard();
                    idCard.ReadCard();
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    if (this.OnError != null)
                    {
                        OnError(ex.Message);
                    }
                }
                // This pause runs after every pass, whether it succeeded or failed, and sets the
                // polling rate to about two attempts per second.
                Thread.Sleep(500);
            }
        }
        private IIDCard GetIDCard()
        {
            IIDCard idCard;
            // A value of 2 selects the SynIDCardAPI reader. Every other value, including the
            // default 0, selects the sdtapi reader.
            if (IDCardType == 2)
            {
                idCard = new IDXZXCardReader();
            }
            else
            {
                idCard = new IDCardReader();
            }
            // The handlers are copied as they are at this moment, so a subscription made during a
            // ReadCard call only reaches readers built on later passes.
            if (this.ReadCardCompleted != null)
            {
                idCard.ReadCardCompleted += ReadCardCompleted;
            }
            if (this.OnError != null)
            {
                idCard.OnError += OnError;
            }
            return idCard;

        }
        private void AbortThread()
        {
            // If Run was never called, thread is null and Dispose does nothing.
            if (thread != null)
            {
                thread.Abort();
            }
        }

        public void Dispose()
        {
            AbortThread();
        }
    }
}

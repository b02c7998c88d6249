/*
 * Holds three process-wide manual-reset signals, each created unsignaled.
 */
using System.Windows.Forms;
using System.Threading;

namespace NorsaRia.Utils
{
    public static class ThreadingHelper
    {
        /// <summary>
        /// Manual reset means that once Set, a signal releases every waiter until Reset is called.
        /// </summary>
        public static EventWaitHandle MainThread = new EventWaitHandle(false, EventResetMode.ManualReset);
        public static EventWaitHandle WorkerThread = new EventWaitHandle(false, EventResetMode.ManualReset);
        public static EventWaitHandle ListThread = new EventWaitHandle(false, EventResetMode.ManualReset);
    }
}

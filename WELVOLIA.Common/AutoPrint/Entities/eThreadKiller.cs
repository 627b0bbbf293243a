/*
 * Pairs a printer thread with a public boolean Kill flag.
 */
namespace WELVOLIA.Common.AutoPrint.Entities
{
    using System.Threading;

    public class eThreadKiller
    {
        #region Fields

        public Thread Printer_thread;
        public bool Kill;

        #endregion
    }
}

/*
 * Loads exchange rates on one background thread and hands each result back to a WinForms control.
 * The static field m_init runs Init when the class is first used, which creates the queue and
 * starts the worker before any RefreshData call can enqueue. RefreshData wraps the date range,
 * control and callback into a CurrencyMultisiteThreadData and queues it. The worker takes requests
 * one at a time in queue order, queries CurrencyMultisite.GetAllFilteredSitesCurrencies and posts
 * the callback to the control's thread with BeginInvoke.
 */
using System;
using System.Data;
using System.Threading;
using Bralavia.Utilities;
using Bralavia.Logger;


namespace WELVOLIA.Common
{

    public static class CurrencyMultisiteThread
    {

        private static Thread m_thread;

        private static WaitableQueue m_queue_currency_multisite;
        private static DateTime m_date_from;
        private static DateTime m_date_to;
        public const int READ_TIME = 5 * 1000; // 5 seconds

        private static bool m_init = Init();

        /// <summary>
        /// One queued request holds the date window to query, the control whose thread must run the
        /// callback, and the callback that receives the loaded table.
        /// </summary>
        public class CurrencyMultisiteThreadData 
        {
          public DateTime m_date_from;
          public DateTime m_date_to;
          public CurrencyMultiSiteChangedHandler m_event_redraw_currencies_rate;
          public Object m_control;
          public CurrencyMultisiteThreadData(DateTime DateFrom, DateTime DateTo, Object Control, CurrencyMultiSiteChangedHandler Event_RedrawCurrenciesRate)
          {
            this.m_date_from = DateFrom;
            this.m_date_to = DateTo;
            this.m_control = Control;
            this.m_event_redraw_currencies_rate = Event_RedrawCurrenciesRate;
          }
        }

        /// <summary>
        /// Currencies Handler
        /// </summary>
        /// <param name="dt_currencies">DataTable</param>
        public delegate bool CurrencyMultiSiteChangedHandler(DataTable dt_currencies);

        /// <summary>
        /// Creates the queue and starts the exchange rates thread
        /// </summary>
        /// <returns></returns>
        static bool Init()
        {
            m_queue_currency_multisite = new WaitableQueue();
            m_date_from = DateTime.MinValue;
            m_date_to = DateTime.MaxValue;
            m_thread = new System.Threading.Thread(MultiCurrency_ExchangeRatesThread);

            m_thread.Name = "MultiCurrency_ExchangeRatesThread";
            // The thread is a background thread, so its endless loop does not keep the process
            // alive on exit.
            m_thread.IsBackground = true;
            m_thread.Start();

            return true;
        }

        /// <summary>
        /// Enqueue a new Currency for information
        /// </summary>
        private static void Currency_Multisite_Enqueue(DateTime DateFrom, DateTime DateTo, Object Control, CurrencyMultiSiteChangedHandler Event_RedrawCurrenciesRate)
        {
          CurrencyMultisiteThreadData _currency_multisite_thread_data = new CurrencyMultisiteThreadData(DateFrom, DateTo, Control, Event_RedrawCurrenciesRate);
          GetQueue().Enqueue(_currency_multisite_thread_data);
        } // Currency_Multisite_Enqueue

        private static WaitableQueue GetQueue()
        {
            return m_queue_currency_multisite;
        }//GetQueue

        /// <summary>
        /// Public call to read a new value from the thread
        /// </summary>
        public static void RefreshData(DateTime DateFrom, DateTime DateTo, Object Control, CurrencyMultiSiteChangedHandler Event_RedrawCurrenciesRate)
        {
          Currency_Multisite_Enqueue(DateFrom, DateTo, Control, Event_RedrawCurrenciesRate);
        } // RefreshData

        public static void MultiCurrency_ExchangeRatesThread()
        {
              Object _thread_info;
              CurrencyMultisiteThreadData _currency_multisite_thread_data;
              Int32 _max_wait_time;
              Int32 _start_ticks;
              DataTable _datatable;

              _datatable = null;

              try
              {
                _start_ticks = Tools.GetTickCount();

                _max_wait_time = -1;
                // The loop runs while Dequeue returns true. Once it returns false the thread ends,
                // and later RefreshData requests are queued but never served.
                while (m_queue_currency_multisite.Dequeue(out _thread_info, _max_wait_time))
                {
                  try
                  {
                  _currency_multisite_thread_data = (CurrencyMultisiteThreadData)_thread_info;

                  _datatable = null;
                  
                  // Requests with DateTime.MinValue as start, or with MaxValue or MinValue as end,
                  // are dropped without calling the callback, so the control is not redrawn for
                  // them.
                  if (_currency_multisite_thread_data.m_date_from == DateTime.MinValue || _currency_multisite_thread_data.m_date_to == DateTime.MaxValue || _currency_multisite_thread_data.m_date_to == DateTime.MinValue)
                    continue;

                  // The success flag is ignored: on a failed query the callback still runs and
                  // receives the empty or partly loaded table.
                  CurrencyMultisite.GetAllFilteredSitesCurrencies(_currency_multisite_thread_data.m_date_from, _currency_multisite_thread_data.m_date_to, out _datatable);


                  // The control must be a UserControl; any other type throws InvalidCastException,
                  // which the per-request catch logs. BeginInvoke is asynchronous, so the worker
                  // moves on without waiting for the redraw, and the callback's bool result is
                  // never seen.
                  if (_currency_multisite_thread_data.m_event_redraw_currencies_rate != null)
                  {
                    ((System.Windows.Forms.UserControl)_currency_multisite_thread_data.m_control).BeginInvoke(_currency_multisite_thread_data.m_event_redraw_currencies_rate, _datatable);
                  }
                  }
                  catch (Exception _ex_item)
                  {
                    // This per-request catch keeps one failing request from stopping the worker.
                    Log.Exception(_ex_item);
                  }
                }
              }
              catch (Exception _ex)
              {
                // This is reached only by a failure outside a single request, after which the
                // thread ends.
                Log.Exception(_ex);
              }
        }

    } // CurrencyMultisiteThread
}

/*
 * Supervises the printer workers. Init starts a start thread that loops: it checks whether any
 * auto-print type is enabled and whether any configured printer is installed. It then creates an
 * AutoPrintPrintingVouchers worker for each installed configured printer that lacks one, and flags
 * workers whose printer is no longer configured. The static dictionaries are shared with the
 * workers. m_dic_queues holds one ticket queue per voucher type, and m_dicc_running_threads maps a
 * printer name to its worker thread and Kill flag. Workers stop themselves when they see the flag
 * and remove their own entry.
 */
using System;
using System.Threading;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using WELVOLIA.Common.AutoPrint.Entities;
using Bralavia.Utilities;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using WELVOLIA.Common.AutoPrint.BusinessLogic;
using Bralavia.Logger;

namespace WELVOLIA.Common.AutoPrint
{
    public class AutoPrintVouchers
    {
        #region Member

        private const String EXCEPTION_WCP_AUTOPRINT_TASK = "Exception into class AutoPrintVouchers.";
        private const String EXCEPTION_MESSAGE = ". Message: ";
        private static Thread m_thread_process_init;
        public static WaitableQueue m_queue_vouchers = new WaitableQueue();
        /// <summary>
        /// One queue per voucher type; each worker reads only the queue for its own type.
        /// </summary>
        public static Dictionary<AutoPrintConfig.VoucherType, WaitableQueue> m_dic_queues = new Dictionary<AutoPrintConfig.VoucherType, WaitableQueue>();
        /// <summary>
        /// Keyed by printer name, so at most one worker runs per printer at a time. The stopping
        /// worker removes its entry, which lets a new worker be created for that printer.
        /// </summary>
        public static Dictionary<String, eThreadKiller> m_dicc_running_threads = new Dictionary<String, eThreadKiller>();

        #endregion

        #region Public

        /// <summary>
        /// Returns at once; all supervision runs on the new thread, which never leaves its loop.
        /// </summary>
        public static void Init()
        {
            m_thread_process_init = new Thread(AutoPrintVouchersStartThread);
            m_thread_process_init.Name = String.Format("AutoPrintVouchersStart");
            m_thread_process_init.Start();
        }

        
        #endregion

        #region Private

        private static void AutoPrintVouchersStartThread()
        {
            Boolean _is_valid_printer;
            // Zero so the first check runs at once. Each pass then sets the wait before the next:
            // 60 s when both print settings are off, 120 s when no configured printer is
            // installed, otherwise 1 s.
            Int32 _sleep = 0;

            _is_valid_printer = false;

            AutoPrintVouchersProcess.Init();

            while (true)
            {
                try
                {
                    Thread.Sleep(_sleep);

                    if (!AutoPrintConfig.CashoutPrintEnabled && !AutoPrintConfig.PaymentTicketVoucherPrintEnabled)
                    {
                        _sleep = 60000;
                        continue;
                    }

                    if (!IsPrinterListInformed())
                    {
                        Log.Warning(String.Format("AutoPrintVouchers :: {0} :: NOT DETECTED PRINTERS.", "AutoPrintVouchersStartThread()"));
                        _sleep = 120000;
                        continue;
                    }

                    _sleep = 1000;
                    // A printer configured for two types gets only one worker, bound to whichever
                    // type comes first here, because the running-thread check is by printer name
                    // alone.
                    foreach (AutoPrintConfig.VoucherType type in AutoPrintConfig.TypesEnabled)
                    {
                        foreach (String _printer in AutoPrintConfig.GetPrintersByTypeVoucher(type))
                        {
                            _is_valid_printer = false;
                            // The flag is reset first because IsValidPrinter only ever sets it to
                            // true. Logging is on, so a configured printer that is not installed
                            // is warned about on every 1 s pass.
                            IsValidPrinter(ref _is_valid_printer, _printer, true);

                            if (_is_valid_printer && !m_dicc_running_threads.ContainsKey(_printer))
                            {
                                AutoPrintPrintingVouchers _printing_vouchers = new AutoPrintPrintingVouchers(_printer, type);
                                _printing_vouchers.Init();
                            }
                        }
                    }

                    // Printers configured for any enabled type count as configured, so workers on
                    // printers no longer configured are flagged to stop.
                    KillOrphanPrinterThreads();
                }
                catch (Exception _ex)
                {
                    // The loop survives any exception and tries again after the current wait.
                    Log.Exception(_ex);
                    Log.Warning(String.Format("Exception into class AutoPrintVouchers.AutoPrintVouchersStartThread. Message: {0} - {1} .",
                                              _ex.Message, WGDB.Now));
                }
            }
        }

        /// <summary>
        /// Flags, rather than stops, every running worker whose printer is in no enabled type's
        /// printer list. Example: printer P has a worker but was removed from the only enabled
        /// type's list, so _found stays false and P's entry gets Kill = true. On its next pass P's
        /// worker exits and removes the entry.
        /// </summary>
        private static void KillOrphanPrinterThreads()
        {
            Boolean _found = false;

            try
            {
                foreach (String _printer in m_dicc_running_threads.Keys)
                {
                    _found = false;
                    foreach (AutoPrintConfig.VoucherType _type in AutoPrintConfig.TypesEnabled)
                    {
                        foreach (String _printer_conf in AutoPrintConfig.GetPrintersByTypeVoucher(_type))
                        {
                            if (_printer_conf.Equals(_printer))
                            {
                                _found = true;
                                break;
                            }
                        }
                        if (_found)
                        {
                            break;
                        }
                    }
                    if (!_found)
                    {
                        m_dicc_running_threads[_printer].Kill = true;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("{0} :: {1}.", MethodBase.GetCurrentMethod().Name, _ex.Message));
            }
        }

        /// <summary>
        /// True when at least one printer configured for an enabled type is installed. An empty list gives false.
        /// </summary>
        private static Boolean IsPrinterListInformed()
        {
            Boolean _is_valid_printer = false;
            List<String> _configured_printers = new List<String>();
            foreach (AutoPrintConfig.VoucherType _type in AutoPrintConfig.TypesEnabled)
            {
                foreach (String _configured in AutoPrintConfig.GetPrintersByTypeVoucher(_type))
                {
                    _configured_printers.Add(_configured);
                }
            }
            string[] _list_printers = _configured_printers.ToArray();

            if (_list_printers.Length > 0)
            {
                foreach (String _printer in _list_printers)
                {
                    _is_valid_printer = false;
                    // Logging is off here, so this check writes nothing to the log.
                    IsValidPrinter(ref _is_valid_printer, _printer);
                    if (_is_valid_printer.Equals(true))
                    {
                        break;
                    }
                }
            }
            else
            {
                _is_valid_printer = false;
            }

            return _is_valid_printer;
        }

        private static Boolean IsConnectedPrinter(String PrinterName)
        {
            try
            {
                String _escaped_name = (PrinterName ?? String.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

                using (ManagementObjectSearcher _managent_search_printers = new ManagementObjectSearcher(String.Format("SELECT * from Win32_Printer WHERE Name LIKE '%{0}'", _escaped_name)))
                {
                    using (ManagementObjectCollection _cols = _managent_search_printers.Get())
                    {
                        try
                        {
                            foreach (ManagementBaseObject _man_bs_obj in _cols)
                            {
                                foreach (PropertyData _property in ((ManagementObject)_man_bs_obj).Properties)
                                {
                                    if (_property.Name.Equals("PrinterStatus") && (!_property.Value.Equals((ushort)3) && !_property.Value.Equals((ushort)4)))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        catch (ManagementException)
                        {
                        }
                    }
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Sets Is_valid to true when Printer exactly matches an installed printer name. It never
        /// sets the flag to false, so otherwise the caller's starting value stands. An empty name
        /// is not looked up and nothing is logged.
        /// </summary>
        private static void IsValidPrinter(ref Boolean Is_valid, String Printer, Boolean Logging = false)
        {
            if (!Printer.Equals(String.Empty))
            {
                foreach (String InstalledPrinter in PrinterSettings.InstalledPrinters)
                {
                    if (Printer.Equals(InstalledPrinter))
                    {
                        Is_valid = true;

                        // The valid-printer message is written only with logging on and only while
                        // no worker exists for the printer, so a running printer is not logged
                        // every second.
                        if (!Logging || m_dicc_running_threads.ContainsKey(Printer))
                        {
                            break;
                        }

                        Log.Message(String.Format("AutoPrintVouchers :: {0} :: Valid printer detected: '{1}'.",
                                                  System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                  Printer));
                        break;
                    }
                }

                // The warning depends on the final flag, so a caller that passes true in never
                // gets it.
                if (!Is_valid & Logging)
                    Log.Warning(String.Format("AutoPrintVouchers :: {0} :: NOT valid printer detected: '{1}'.",
                                              MethodBase.GetCurrentMethod().Name,
                                              Printer));
            }
        }


        #endregion

    }
}

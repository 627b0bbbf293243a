/*
 * Cancels a print job that stays stuck, by querying every spooler job through WMI. Only the first
 * job returned for the named printer is examined. It is examined only when its StatusMask equals
 * 0x1000 and its JobStatus is "Sent to Printer" or empty. The first call that sees such a job
 * records its id, document and tick. A later call that still finds the same job more than
 * MAX_SENT_TO_PRINTER_TIME ms later deletes it. The method therefore works only when called
 * repeatedly, and it swallows every error.
 */
using System;
using System.Management;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public static class PrinterJobs
  {
    /// <summary>
    /// Kept between calls, and cleared after a deletion so the next stuck job starts its own
    /// timing.
    /// </summary>
    private static Int32 m_last_sent_to_printer_job_id = 0;
    private static String m_last_sent_to_printer_document = "";
    private static Int32 m_last_sent_to_printer_tick = 0;

    private const Int32 MAX_SENT_TO_PRINTER_TIME = 1000;

    public static void CancelHungPrintJob(String PrinterName)
    {
      try
      {
        ManagementObjectSearcher _data;
        ManagementObjectCollection _printers;

        _data = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob");
        _printers = _data.Get();
        
        String _inst;
        Int32 _job_id;
        String _status_;
        String _document;
        Int32 _status_mask;

        Boolean _first_job;

        _first_job = true;
        
        foreach (ManagementObject _p in _printers)
        {
          // Name holds the printer name and the job id separated by a comma; it is split to get
          // both.
          _inst = _p.Properties["Name"].Value.ToString();
          if (String.Compare(_inst.Split(Convert.ToChar(","))[0], PrinterName, true) == 0)
          {
            _job_id = System.Convert.ToInt32(_inst.Split(Convert.ToChar(","))[1]);
            _document = _p.Properties["Document"].Value.ToString();
            _status_ = "";
            if (_p.Properties["JobStatus"].Value != null)
            {
              _status_ = _p.Properties["JobStatus"].Value.ToString();
            }
            _status_mask = 0;
            if (_p.Properties["StatusMask"].Value != null)
            {
              if (!Int32.TryParse(_p.Properties["StatusMask"].Value.ToString(), out _status_mask))
              {
                _status_mask = 0;
              }
            }
            if (_first_job && _status_mask == 0x1000)
            {
              if (String.Compare(_status_, "Sent to Printer", true) == 0
                || _status_ == "")
              {
                
                // For example, job 12 first seen at tick 0 and seen again at 1250 ms is deleted.
                // Seen again at 800 ms, it is kept and checked on the next call.
                if (_job_id == m_last_sent_to_printer_job_id
                    && String.Compare(_document, m_last_sent_to_printer_document, true) == 0)
                {
                  if (Tools.GetElapsedTicks(m_last_sent_to_printer_tick) > MAX_SENT_TO_PRINTER_TIME)
                  {
                    _p.Delete();
                    m_last_sent_to_printer_job_id = 0;
                    m_last_sent_to_printer_document = "";
                  }
                }
                else
                {
                  m_last_sent_to_printer_job_id = _job_id;
                  m_last_sent_to_printer_document = _document;
                  m_last_sent_to_printer_tick = Tools.GetTickCount();
                }
                
                break;
              }
            }
            
            // Cleared after the first job of this printer, so later jobs are never examined, even
            // when the first was skipped.
            _first_job = false;
          }
        }
      }
      catch { }
    } // CancelHungPrintJob
  } // PrinterJobs
} // WELVOLIA.Common

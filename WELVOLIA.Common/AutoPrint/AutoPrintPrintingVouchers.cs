/*
 * Runs one background worker per printer that takes pending voucher tickets from the shared
 * in-memory queue for its voucher type, renders each ticket's HTML to an image and sends it to the
 * printer through System.Drawing.Printing. Init registers the worker in
 * AutoPrintVouchers.m_dicc_running_threads and then starts ProcessPendingPrintTickets, which polls
 * until that entry's Kill flag is set. For each pending ticket, SendToPrintTicket prints first.
 * Then, in one database transaction, it deletes the ticket's pending-print row and marks its
 * cash-out report entry as printed. Workers bound to the same voucher type share one queue, so
 * each ticket goes to whichever of them dequeues it first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Collections;
using System.Threading;
using System.Text;

using System.Security.Principal;
using System.Management;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using WELVOLIA.Common.AutoPrint.BusinessLogic;
using WELVOLIA.Common.AutoPrint.Entities;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Vouchers.Application.AutoPrint.Entities;
using Bralavia.Logger;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.AutoPrint
{
    /// <summary>
    /// Each instance is bound to one printer name and one voucher type for its lifetime. The
    /// constructor sets both, and the worker loop reads them on every pass.
    /// </summary>
    public class AutoPrintPrintingVouchers
    {
        #region Members

        /// <summary>
        /// Worker thread created by Init; it is also passed to PrintHtml each time a ticket is
        /// printed.
        /// </summary>
        private Thread m_thread_process_pending_tickets_queue;
        private AutoPrintVouchersManager m_manager;
        private Object m_locker = new Object();

        /// <summary>
        /// Printer name. It is the key into AutoPrintVouchers.m_dicc_running_threads and the
        /// PrinterSettings.PrinterName, and it appears in the thread and document names.
        /// </summary>
        public String Instance_Printer { get; set; }

        /// <summary>
        /// Created on first use, then reused for every ticket this worker handles.
        /// </summary>
        private AutoPrintVouchersManager managerBL
        {
            get
            {
                if (m_manager == null)
                {
                    m_manager = new AutoPrintVouchersManager();
                }
                return m_manager;
            }
        }

        /// <summary>
        /// Selects which queue in AutoPrintVouchers.m_dic_queues this worker drains.
        /// </summary>
        public AutoPrintConfig.VoucherType Type { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the printer and the type; nothing runs until Init is called.
        /// </summary>
        public AutoPrintPrintingVouchers(String Printer, AutoPrintConfig.VoucherType Type)
        {
            Instance_Printer = Printer;
            this.Type = Type;
        }

        #endregion

        #region Public Functions

        public void Init()
        {
            try
            {
                m_thread_process_pending_tickets_queue = new Thread(ProcessPendingPrintTickets);
                m_thread_process_pending_tickets_queue.Name = String.Format("PendingPrintSearchThread_{0}", Instance_Printer);
                // The entry is added before Start so that the worker's first lookup of its own
                // Kill flag finds it. Dictionary.Add throws if this printer already has an entry.
                // The catch below then logs the exception, and the thread is never started.
                AutoPrintVouchers.m_dicc_running_threads.Add(Instance_Printer, new eThreadKiller() 
                {
                     Printer_thread = m_thread_process_pending_tickets_queue,
                     Kill = false
                });
                m_thread_process_pending_tickets_queue.Start();

                Log.Message(String.Format("AutoPrintVouchers :: {0} :: Printer thread '{1}' has been created.", MethodBase.GetCurrentMethod().Name, Instance_Printer));
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
        }


        #endregion

        #region Private Functions

        private void ProcessPendingPrintTickets()
        {
            // Zero so the first pass runs at once; after that, the branch taken on the previous
            // pass sets the delay.
            Int32 _time_between_executions = 0;

            try
            {
                while (true)
                {
                    // The kill flag is checked before sleeping. The worker removes its own entry
                    // on exit, which frees the printer name so the start thread can create a new
                    // worker if the printer is configured again later.
                    if (AutoPrintVouchers.m_dicc_running_threads[Instance_Printer].Kill)
                    {
                        Log.Warning(String.Format("{0} :: Thread of printer '{1}' is going to be killed.", MethodBase.GetCurrentMethod().Name, Instance_Printer));
                        AutoPrintVouchers.m_dicc_running_threads.Remove(Instance_Printer);
                        break;
                    }

                    // A kill flag set during this sleep is seen only on the next pass. With a 5
                    // second setting, stopping can therefore take up to 5 s.
                    Thread.Sleep(_time_between_executions);

                    // While this process is not the principal for the AutoPrint service, the queue
                    // is left alone and the check repeats every second.
                    if (!Bralavia.CommonExtended.Services.IsPrincipal("AutoPrint"))
                    {
                        _time_between_executions = 1000;
                        continue;
                    }

                    // Example: CashoutSecondsOfSleepTimeBetweenPrints = 5 gives a 5000 ms wait
                    // before the next pass. The same setting applies whatever voucher type this
                    // worker serves.
                    _time_between_executions = 1000 * AutoPrintConfig.CashoutSecondsOfSleepTimeBetweenPrints;

                    // Only one ticket is handled per pass, so one worker draining a queue of 10
                    // tickets with a 5 second setting takes about 50 s. A type with no queue entry
                    // is simply skipped.
                    if (AutoPrintVouchers.m_dic_queues.ContainsKey(Type))
                    {
                        if (AutoPrintVouchers.m_dic_queues[Type].Count > 0)
                        {
                            lock (m_locker)
                            {
                                SendToPrintTicket();
                            }
                        }
                    }
                }

                Log.Warning(String.Format("{0} :: Thread of printer '{1}' has been exited.", MethodBase.GetCurrentMethod().Name, Instance_Printer));
            }
            catch (Exception _ex)
            {
                // Any exception ends the loop, and with it the worker thread; the exception is
                // only logged.
                Log.Error(String.Format("{0} :: {1}.", MethodBase.GetCurrentMethod().Name, _ex.Message));
            }
        }

        private void SendToPrintTicket()
        {
            ePendingPrintVoucher _pending_ticket;

            // All work for one ticket runs in one DB_TRX. It is committed even when the ticket is
            // not Pending, and rolled back on any exception.
            using (DB_TRX _trx = new DB_TRX())
            {
                try
                {
                    // The ticket leaves the in-memory queue here, before anything is printed or
                    // written, so a later rollback does not return it to the queue.
                    _pending_ticket = (ePendingPrintVoucher)AutoPrintVouchers.m_dic_queues[Type].Dequeue();

                    // Tickets whose status is not Pending are dropped from the queue without
                    // printing and without database changes.
                    if (_pending_ticket.Status.Equals(AutoPrintConfig.AutoPrintStatus.Pending))
                    {
                        // Printing comes before the database updates and goes through the
                        // three-argument overload, which takes only the ticket's HTML.
                        PrintHtml(m_thread_process_pending_tickets_queue, Instance_Printer, _pending_ticket.Html);

                        // A failed delete or status update is logged but does not stop the commit,
                        // so once printed the ticket is not retried.
                        if (!managerBL.PendingPrintVouchers.DeleteVouchersToPrint(_pending_ticket.VoucherId, _pending_ticket.Type, _trx.SqlTransaction))
                            Log.Error(String.Format("Cannot delete voucher in DB for VoucherId: {0}", _pending_ticket.VoucherId));

                        if (!managerBL.CashOutReport.UpdatePrintStatus(_pending_ticket.VoucherId, AutoPrintConfig.AutoPrintStatus.Printed, _trx.SqlTransaction))
                            Log.Error(String.Format("Cannot update print status in DB for VoucherId: {0}", _pending_ticket.VoucherId));
                    }

                    _trx.Commit();
                }
                catch (Exception _ex)
                {
                    _trx.Rollback();
                    Log.Error(String.Format("{0} :: {1}.", MethodBase.GetCurrentMethod().Name, _ex.Message));
                }
            }
        }

        /// <summary>
        /// Prints the vouchers of the voucher's operation through VoucherPrint, on this worker's
        /// thread. The Thread, Printer and Html parameters are not used here.
        /// </summary>
        private static void PrintHtml(Thread T_thread, String Printer, String Html, Int64 VoucherId)
        {
            try
            {
                Int64 _operation_id;
                ArrayList _vouchers = new ArrayList();

                if (!GetVoucherOperationID(VoucherId, out _operation_id))
                {
                    return;
                }

                SqlTransaction _sql_trx = null;
                DataTable _dt_vouchers = null;

                _sql_trx = WGDB.Connection().BeginTransaction();

                ResponseDto<OperationCode> _operation_code_response = InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.GetOperationCode(_operation_id, _sql_trx);

                _dt_vouchers = WELVOLIA.CommonA.VoucherManager.GetVouchersFromId(WELVOLIA.Common.VoucherSource.FROM_OPERATION, _operation_id, _sql_trx);

                if (_dt_vouchers != null && _dt_vouchers.Rows.Count > 0)
                {
                    HtmlPrinter.Init();

                    foreach (DataRow _row in _dt_vouchers.Rows)
                    {
                        Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher _voucher;

                        _voucher = new Bralavia.Vouchers.Application.VoucherBusinessLogics.Voucher();
                        _voucher.VoucherHTML = (String)_row["CV_HTML"];
                        _voucher.OperationCode = OperationCode.NOT_SET;
                        // VoucherPrint reads the copies to print from the voucher's parameters.
                        _voucher.VoucherParams = WELVOLIA.CommonA.OperationVoucherParams.OperationVoucherDictionary.GetParameters(_voucher.OperationCode);
                        _voucher.PrintMode = PrintMode.Preview;
                        _voucher.SqlTrx = _sql_trx;
                        _voucher.PrintVoucher = true;

                        if (_voucher.NumPendingCopies == 0)
                        {
                            _voucher.NumPendingCopies++;
                        }

                        _vouchers.Add(_voucher);
                    }
                }

                _sql_trx.Commit();

                VoucherPrint.Print(_vouchers);
            }
            catch (Exception)
            {
                Log.Error(String.Format("ERROR: WELVOLIA.CommonA >> AutoPrintPrintingVoucher. VoucherId: {0}", VoucherId));
            }
        }

        /// <summary>
        /// Renders the HTML to an image and prints it as one page whose paper size equals the image
        /// size, with all margins at zero. Errors, including an invalid printer, are logged and not
        /// rethrown, so the caller cannot tell whether anything was printed.
        /// </summary>
        internal static void PrintHtml(Thread T_thread, String Printer, String Html)
        {
            try
            {
                Int32 _paper_width;
                Int32 _paper_height;
                // Rendering bounds in pixels: the image is at least 300 by 200 and at most 350 by
                // 1000, and HtmlRender picks the size within those bounds from the content.
                Int32 _img_min_width = 300;
                Int32 _img_max_width = 350;
                Int32 _img_min_height = 200 ;
                Int32 _img_max_height = 1000;

                using (PrintDocument _print = new PrintDocument())
                {
                    using (Image _image = TheArtOfDev.HtmlRenderer.WinForms.HtmlRender.RenderToImageGdiPlus(Html, new Size(_img_min_width, _img_min_height), new Size(_img_max_width, _img_max_height)))
                    {
                        // PaperSize counts in hundredths of an inch, so taking the pixel size as
                        // is turns a 340 by 800 image into a 3.4 by 8 inch page.
                        _paper_width  = _image.Width;
                        _paper_height = _image.Height;

                        _print.DefaultPageSettings.PaperSize = new PaperSize 
                        {
                            Height = _paper_height,
                            Width = _paper_width,
                            PaperName = "Custom"
                        };

                        // A new GUID keeps each spooled document name distinct, even for repeated
                        // prints to the same printer.
                        _print.DocumentName = String.Format("{0}_{1}.html", Printer, Guid.NewGuid().ToString());
                        // Margins are zeroed on both the document's and the printer settings'
                        // default page settings, so the image starts at the top-left corner of the
                        // paper.
                        _print.DefaultPageSettings.Margins.Top = 0;
                        _print.DefaultPageSettings.Margins.Bottom = 0;
                        _print.DefaultPageSettings.Margins.Left = 0;
                        _print.DefaultPageSettings.Margins.Right = 0;

                        _print.PrinterSettings.DefaultPageSettings.Margins.Top = 0;
                        _print.PrinterSettings.DefaultPageSettings.Margins.Bottom = 0;
                        _print.PrinterSettings.DefaultPageSettings.Margins.Left = 0;
                        _print.PrinterSettings.DefaultPageSettings.Margins.Right = 0;

                        // IsValid below checks this name; a printer that is not installed makes it
                        // false.
                        _print.PrinterSettings.PrinterName = Printer;

                        // The handler runs during Print, inside both using blocks, so _image is
                        // still alive. ResizeImage scales the image to 300 pixels wide at its own
                        // height, so a 340 by 800 render becomes 300 by 800 and is drawn unscaled
                        // at the page origin. Since HasMorePages is left false, exactly one page
                        // is printed.
                        _print.PrintPage += new PrintPageEventHandler((object sendr, PrintPageEventArgs evt) => {
                            try
                            {
                                evt.Graphics.DrawImageUnscaled(ResizeImage(_image, _img_min_width, _image.Height), 0, 0, _paper_width, _paper_height);
                            }
                            catch (Exception exe)
                            {
                                T_thread.Abort();
                                Log.Error(String.Format("{0} :: {1}.", "PrintDocument.PrintPage", exe.Message));
                            }
                        });

                        _print.BeginPrint += new PrintEventHandler((object sendr, PrintEventArgs evt) => {

                        });
                        _print.EndPrint += new PrintEventHandler((object sendr, PrintEventArgs evt) => {
                            
                        });

                        // When the printer settings are not valid, nothing is sent and only an
                        // error is logged.
                        if (_print.PrinterSettings.IsValid)
                        {
                            _print.Print();
                        }
                        else
                        {
                            Log.Error(String.Format("{0} :: Established PrinterSettings Not Supported for printer: '{1}' ||||.", MethodBase.GetCurrentMethod().Name, Printer));
                        }
                    }
                }                
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("{0} :: {1}.", MethodBase.GetCurrentMethod().Name, _ex.Message));
            }
        }

        private static Boolean GetVoucherOperationID(Int64 VoucherID, out Int64 OperationID)
        {
            StringBuilder _sb;

            OperationID = 0;
            try
            {
                _sb = new StringBuilder();
                _sb.AppendLine("SELECT CV_OPERATION_ID              ");
                _sb.AppendLine("  FROM CASHIER_VOUCHERS             ");
                _sb.AppendLine("  WHERE CV_VOUCHER_ID = @pVoucherID ");

                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _cmd.Parameters.Add("@pVoucherID", SqlDbType.Int).Value = VoucherID;
                        OperationID = (Int64)_cmd.ExecuteScalar();
                    }

                    // No commit needed

                    return true;
                }
            }
            catch (SqlException _sql_ex)
            {
                Log.Warning(String.Format("Error WELVOLIA.CommonA.AutoprintPrintingVouchers >> GetVoucherOperationID. Voucher ID = {0}", VoucherID));
                Log.Error(_sql_ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Returns a new bitmap of exactly width by height that holds the whole source image
        /// stretched to fit, with the source's resolution. The caller owns the returned bitmap.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            var destRect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = System.Drawing.Graphics.FromImage(destImage))
            {
                // SourceCopy writes source pixels, alpha included, without blending them into the
                // blank target; the high-quality settings select bicubic sampling for the resize.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY mirrors the image at its edges for sampling, which stops
                    // interpolation from pulling a dark fringe into the border pixels.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }
        #endregion

    }
}

using System;
using System.Collections.Generic;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
    /// <summary>
    /// Static helpers that read cashier settings through GeneralParam to decide, for payments and
    /// handpays, whether the barcode ticket, the operation voucher or both get printed.
    /// </summary>
    public static class PaymentTicket
    {
        /// <summary>
        /// The numeric values match the integer stored in the Cashier.PaymentTicketMode setting;
        /// Default means the payment ticket mode is off.
        /// </summary>
        public enum PaymentTicketMode
        {
            Default = 0,
            PrintBoth = 1,
            PrintOnlyVoucher = 2
        }

        public static PaymentTicketMode GetPaymentTicketMode()
        {
            int _payment_ticket_mode;

            _payment_ticket_mode = GeneralParam.GetInt32("Cashier", "PaymentTicketMode", 0);

            // A stored value outside 0 to 2, such as 5 or -1, falls back to Default, so the cast
            // below always yields a defined member.
            if (_payment_ticket_mode < 0 || _payment_ticket_mode > 2)
            {
                _payment_ticket_mode = 0;
            }

            return (PaymentTicketMode)_payment_ticket_mode;
        }

        public static Boolean IsPaymentTitoTicketPrintable()
        {
            // Only PrintOnlyVoucher suppresses the ticket; Default and PrintBoth both give true.
            return !IsPaymentTicketModeEnabled() || GetPaymentTicketMode() != PaymentTicketMode.PrintOnlyVoucher;
        }
        public static Boolean IsPaymentTitoTicketPrintable(HandPayCommon Handpay)
        {
            PaymentTicketMode _payment_ticket_mode;

            // The handpay-specific mode is Default for types missing from the configured list, so
            // those handpays keep their ticket even in PrintOnlyVoucher mode.
            _payment_ticket_mode = HandPayAuthorizationMode(Handpay);

            return !IsPaymentTicketModeEnabled(_payment_ticket_mode) || _payment_ticket_mode != PaymentTicketMode.PrintOnlyVoucher;
        }

        public static Boolean IsPaymentTicketModeEnabled()
        {
            return GetPaymentTicketMode() != PaymentTicketMode.Default;
        }

        public static Boolean IsPaymentTicketModeEnabled(PaymentTicketMode Mode)
        {
            return Mode != PaymentTicketMode.Default;
        }

        public static String GetPaymentTicketName()
        {
            return GeneralParam.GetString("Cashier", "PaymentTicketName", "Ticket de Pago");
        }

        /// <summary>
        /// For CASH_IN the voucher needs both Generate and Print; other operations need only
        /// Generate. Both flags default to true when unset.
        /// </summary>
        private static Boolean IsOPerationVoucherPrintable(OperationCode Operation)
        {
            if (Operation == OperationCode.CASH_IN)
            {
                return GeneralParam.GetBoolean("Cashier.Voucher", "Generate", true) && GeneralParam.GetBoolean("Cashier.Voucher", "Print", true); ;
            }
            else
            {
                return GeneralParam.GetBoolean("Cashier.Voucher", "Generate", true);
            }
        }

        public static Boolean IsOPerationVoucherPrintableMandatory(OperationCode Operation)
        {
            // With the mode off, or while the ticket still prints, the voucher is always reported
            // as mandatory; only PrintOnlyVoucher mode reaches the per-operation checks.
            if (!IsPaymentTicketModeEnabled())
            {
                return true;
            }
            else
            {
                if (IsPaymentTitoTicketPrintable())
                {
                    return true;
                }
                // The operation have to be mandatory and have a voucher to print
                else if (IsOPerationVoucherPrintable(Operation))
                {
                    WELVOLIA.Common.OperationVoucherParams.VoucherParameters _operation_params;
                    // The per-operation parameters repeat the CASH_IN rule of the global check, so
                    // the global flags and the operation's own flags must both allow printing.
                    _operation_params = Bralavia.CommonExtended.OperationVoucherParams.OperationVoucherDictionary.GetParameters(Operation);

                    // Check if the operation allow to print
                    if (Operation == OperationCode.CASH_IN)
                    {
                        return _operation_params.Generate && _operation_params.Print;
                    }
                    else
                    {
                        return _operation_params.Generate;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public static PaymentTicketMode HandPayAuthorizationMode(HandPayCommon HandPay)
        {
            return HandPayAuthorizationMode(HandPay.Type);
        }

        public static PaymentTicketMode HandPayAuthorizationMode(HANDPAY_TYPE HandPayType)
        {
            String _value;
            PaymentTicketMode _ticketmode;
            List<String> _list;

            _ticketmode = GetPaymentTicketMode();
            // Returning here means the handpay list is never read while the mode is off.
            if (_ticketmode == PaymentTicketMode.Default)
            {
                return PaymentTicketMode.Default;
            }

            _value = GeneralParam.GetString("Cashier", "PaymentTicketMode.HpList", DefaultHandPaysList());
            // A configured but empty value falls back to the built-in list, just as a missing key
            // does through the GetString default.
            if (String.IsNullOrEmpty(_value))
            {
                _value = DefaultHandPaysList();
            }
            // Entries are matched by exact string comparison with the numeric type, e.g. JACKPOT
            // matches "2" in "0,2,10", while an entry written as " 2" would not.
            _list = new List<String>(_value.Split(','));

            if (_list.Contains(((Int32)HandPayType).ToString()))
            {
                return _ticketmode;
            }
            return PaymentTicketMode.Default; // If its not found then return default mode
        }

        public static Boolean BarcodePrintable()
        {
            // Does not check whether the mode is enabled; Default and PrintBoth both allow the
            // barcode.
            return (GetPaymentTicketMode() != PaymentTicketMode.PrintOnlyVoucher);
        }

        public static Boolean BarcodePrintable(HANDPAY_TYPE HandPayType)
        {
            return (HandPayAuthorizationMode(HandPayType) != PaymentTicketMode.PrintOnlyVoucher);
        }

        /// <summary>
        /// True both when the global mode is off and when the handpay type is absent from the list.
        /// </summary>
        public static Boolean IsHandPayAuthorizationByDefaultMode(HANDPAY_TYPE HandPayType)
        {
            return HandPayAuthorizationMode(HandPayType) == PaymentTicketMode.Default;

        }

        /// <summary>
        /// Builds the comma-separated type codes used when the list setting is missing or empty; it
        /// has no trailing comma, so splitting it yields no empty entry.
        /// </summary>
        private static String DefaultHandPaysList()
        {
            return ((Int32)HANDPAY_TYPE.MANUAL).ToString() + ","                      //  0: Manual
                 + ((Int32)HANDPAY_TYPE.JACKPOT).ToString() + ","                     //  2: Jackpot
                 + ((Int32)HANDPAY_TYPE.HANDPAY).ToString() + ","                     // 10: Handpay
                 + ((Int32)HANDPAY_TYPE.PROGRESSIVE_JP).ToString() + ","              // 30: Progressive
                 + ((Int32)HANDPAY_TYPE.CANCELLED_PROMOTION).ToString() + ","         //999: Cancelled promotion
                 + ((Int32)HANDPAY_TYPE.MANUAL_PROMOTION).ToString() + ","            //  1000: Promotion Winup Cash desk
                 + ((Int32)HANDPAY_TYPE.MANUAL_TOWIN_ADJUSTMENT).ToString();          //  1001: Adjust to win/manual operation

        }
    }
}

/*
 * Pairs a list of received notes with a decimal total, both set once in the constructor.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.KisanObjects
{
    public class KisanCurrencyInfo
    {
        public KisanCurrencyInfo(List<NoteReceived> currencies, decimal totalAmount)
        {
            // Keeps the caller's list itself, not a copy, so later edits to it show here.
            Currencies = currencies;
            TotalAmount = totalAmount;
        }

        public List<NoteReceived> Currencies { get; }
        public decimal TotalAmount { get; }
    }
}

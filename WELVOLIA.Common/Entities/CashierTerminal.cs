/*
 * Holds a cashier terminal's settings as plain get/set properties with no defaults, validation or
 * behaviour, so every numeric property starts at zero and every String at null until a caller
 * assigns it.
 */
using System;
using WELVOLIA.Common;

namespace WELVOLIA.Common.Entities
{
    public class CashierTerminal
    {
        public Int32 Id { get; set; }
        public String Name { get; set; }
        public Int32 TerminalId { get; set; }
        public Boolean HideOsk { get; set; }
        public Int64 SequenceId { get; set; }
        public Int64 VirtualAccountId { get; set; }
        public Int32 GamingTableId { get; set; }
        public Int32 IdCardScannerModel { get; set; }
        public String IdCardScannerConfig { get; set; }
        public Int32 CountRId { get; set; }
        public Boolean PinpadEnabled { get; set; }
        public String RelatedDeviceIp { get; set; }
        public Int32 RelatedDeviceDraw { get; set; }
        public Int32 BankId { get; set; }
        public String FloorId { get; set; }
        public Int32 Position { get; set; }
        public String CardPrinterName { get; set; }
        /// <summary>
        /// PermissionsMode is a bare Int32 with no enum or range check here, so any integer value
        /// is accepted.
        /// </summary>
        public Int32 PermissionsMode { get; set; }
        public Int32 DeviceDrawTerminalId { get; set; }
    }
}

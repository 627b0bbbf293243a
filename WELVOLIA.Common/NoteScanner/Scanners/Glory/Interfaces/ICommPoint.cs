/*
 * Wraps a counting device control from AxCOMMPOINTLib: CreateControl builds it, string properties
 * carry the serial and stacker settings, events report alarms, count end, hopper and stacker
 * changes, and methods drive the device. OpenDevice and OpenSubDevice take a port name, while the
 * other device calls take an lHandle. Most device calls return an int and also write the machine
 * state into a ref int, so callers have both a return code and a state to check.
 */
using AxCOMMPOINTLib;
using System;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces
{
    public interface ICommPoint
    {
        /// <summary>
        /// Builds the wrapped control object; the properties, events and methods below act on it.
        /// </summary>
        void CreateControl();


        string BarCodeLength { get; set; }

        string BatchStackerNumber { get; set; }

        int BatchStatus { get; set; }

        /// <summary>
        /// Main port serial settings are plain strings rather than the NoteCounter enums; the
        /// Sub-prefixed properties further down hold a separate set for the sub device.
        /// </summary>
        string Baud { get; set; }

        string CurrencyCashList { get; set; }

        string CurrencyCode { get; set; }

        string CurrencyCodeList { get; set; }

        string DataBit { get; set; }

        string DepositCounts { get; set; }

        string DepositCountsATM { get; set; }

        string DepositCountsTLR { get; set; }

        string DepositCountsUNFIT { get; set; }

        int DepositStatus { get; set; }

        int DeviceModel { get; set; }

        string FileAddress { get; set; }

        string FlowControl { get; set; }

        string FullStackerNumber { get; set; }

        int FullStatus { get; set; }

        int HopperStatus { get; set; }

        string Parity { get; set; }

        int RejectStackerStatus { get; set; }

        string RemainStackerNumber { get; set; }

        /// <summary>
        /// Integer and boolean switches on the control; their meaning is set by the control itself.
        /// </summary>
        int SetEvent { get; set; }

        bool SimExeSW { get; set; }

        int StackerStatus { get; set; }

        string StackerStatusNumber { get; set; }

        string StopBit { get; set; }

        string SubBaud { get; set; }

        string SubDataBit { get; set; }

        string SubFlowControl { get; set; }

        string SubParity { get; set; }

        string SubStopBit { get; set; }


        event _DCommPointEvents_AlarmEventHandler Alarm;

        event _DCommPointEvents_CountEndEventHandler CountEnd;

        event EventHandler DblClick;

        event _DCommPointEvents_HopperOnEventHandler HopperOn;

        event _DCommPointEvents_StackerEmptyEventHandler StackerEmpty;

        /// <summary>
        /// The event name matches its handler type from AxCOMMPOINTLib and must stay as written for
        /// the binding to work.
        /// </summary>
        event _DCommPointEvents_StautsUpdateEventHandler StautsUpdate;



        void AboutBox();

        /// <summary>
        /// Transaction and count calls share one shape: the handle in, an int result out, and the
        /// machine state through lpMachineState.
        /// </summary>
        int CancelTransaction(int lHandle, ref int lpMachineState);

        int CloseDevice(int lHandle, ref int lpMachineState);

        int CloseSubDevice(int lHandle, ref int lpMachineState);

        int CurrencyUpdate(int lHandle, ref int lpMachineState);

        int DispPropaty();

        void DoClick();

        /// <summary>
        /// Count results come back through ref object parameters, which the caller has to cast to
        /// the expected type after the call.
        /// </summary>
        int EndTransaction(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);

        int GetCancelCounts(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);

        int GetCountingState(int lHandle, ref int lpMachineState);

        int GetCounts(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);

        int GetCountsATM(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);

        int GetCountsTLR(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);

        int GetCountsUNFIT(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);

        int GetCountsWithCorrect(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);

        int GetEndTransCounts(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState);

        /// <summary>
        /// Returns counts, denominations and bill kinds as three separate ref objects in a single
        /// call.
        /// </summary>
        int GetRemainBatch(int lHandle, ref object lpsaryDnmCount, ref object lpsaryDenomi, ref object lpsaryBillKind, ref int lpMachineState);

        int GetRemainStacker(int lHandle, ref int lpRemainStacker, ref int lpMachineState);

        int GetSettingData(int lHandle, ref object lpsaryMachineSetting, ref int lpMachineState);

        int GetStackerConfigs(int lHandle, ref int lpMachineState);

        /// <summary>
        /// Ticket queries take no handle; GetTicketInfo returns a bool instead of an int code and
        /// fills the availability, serial number and barcode by ref.
        /// </summary>
        int GetTicketCount();

        bool GetTicketInfo(int lIndex, ref short sAvailable, ref int lSerialNumber, ref string bstrBarCode);

        /// <summary>
        /// Reads from a file address rather than a port and takes no handle.
        /// </summary>
        int InitialFileRead(string pstrFileAddress);

        int IsHopperEmpty(int lHandle, ref int lpMachineState);

        int IsRejectEmpty(int lHandle, ref int lpMachineState);

        int IsSuspectEmpty(int lHandle, ref int lpMachineState);

        /// <summary>
        /// Takes a port name instead of a handle and returns an int.
        /// </summary>
        int OpenDevice(string bsCommPort, ref int lpMachineState);

        int OpenSubDevice(string bsCommPort, ref int lpMachineState);

        int ResetDevice(int lHandle, ref int lpMachineState);

        /// <summary>
        /// The batch numbers go in as an object by value, not by ref like the count outputs.
        /// </summary>
        int SetBatchSize(int lHandle, object lsaryBatchNum, ref int lpMachineState);

        int SetStackerConfig(int lHandle, int lConfigNo, ref int lpMachineState);

        int StartCount(int lHandle, ref int lpMachineState);

        int StartTransaction(int lHandle, ref int lpMachineState);

        int StopCount(int lHandle, ref int lpMachineState);
    }
}

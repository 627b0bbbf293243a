// Stand-in for the vendor's note-scanner device control (AxCOMMPOINTLib: the Windows Forms wrapper of
// CommPoint.ocx that drives the Glory note counter). No device stands behind it: it keeps the control's
// properties, answers each call with the control's return codes (0 OK, -1 invalid handle, -2 improper
// machine state) and moves the deposit status the way the device does, so the scanner code runs.
using System;
using System.Windows.Forms;

namespace AxCOMMPOINTLib
{
  /// <summary>
  /// Arguments of the CountEnd event: the status the device reports when a count ends.
  /// </summary>
  public class _DCommPointEvents_CountEndEvent
  {
    public short status;

    public _DCommPointEvents_CountEndEvent(short Status)
    {
      this.status = Status;
    }
  } // _DCommPointEvents_CountEndEvent

  public delegate void _DCommPointEvents_AlarmEventHandler(object sender, EventArgs e);
  public delegate void _DCommPointEvents_CountEndEventHandler(object sender, _DCommPointEvents_CountEndEvent e);
  public delegate void _DCommPointEvents_HopperOnEventHandler(object sender, EventArgs e);
  public delegate void _DCommPointEvents_StackerEmptyEventHandler(object sender, EventArgs e);
  public delegate void _DCommPointEvents_StautsUpdateEventHandler(object sender, EventArgs e);

  /// <summary>
  /// The device control.
  /// </summary>
  public class AxCommPoint : Control
  {
    private const int DEVICE_ONLINE_TRANS_ONLINE = 101;
    private const int DEVICE_ONLINE_WAITING_TRANS = 104;
    private const int DEVICE_TRANS_ENDED = 107;
    private const int NO_STATUS = 0;
    private const int RET_OK = 0;
    private const int RET_INVALID_HANDLE = -1;
    private const int RET_IMPROPER_MACHINE_STATE = -2;
    private const int COUNTS_LENGTH = 96;

    private int m_handle;
    private int m_sub_handle;
    private int m_next_handle = 1;
    public string BarCodeLength { get; set; }
    public string BatchStackerNumber { get; set; }
    public string Baud { get; set; }
    public string CurrencyCashList { get; set; }
    public string CurrencyCode { get; set; }
    public string CurrencyCodeList { get; set; }
    public string DataBit { get; set; }
    public string DepositCounts { get; set; }
    public string DepositCountsATM { get; set; }
    public string DepositCountsTLR { get; set; }
    public string DepositCountsUNFIT { get; set; }
    public string FileAddress { get; set; }
    public string FlowControl { get; set; }
    public string FullStackerNumber { get; set; }
    public string Parity { get; set; }
    public string RemainStackerNumber { get; set; }
    public string StackerStatusNumber { get; set; }
    public string StopBit { get; set; }
    public string SubBaud { get; set; }
    public string SubDataBit { get; set; }
    public string SubFlowControl { get; set; }
    public string SubParity { get; set; }
    public string SubStopBit { get; set; }
    public int BatchStatus { get; set; }
    public int DepositStatus { get; set; }
    public int DeviceModel { get; set; }
    public int FullStatus { get; set; }
    public int HopperStatus { get; set; }
    public int RejectStackerStatus { get; set; }
    public int SetEvent { get; set; }
    public int StackerStatus { get; set; }
    public bool SimExeSW { get; set; }

    /// <summary>
    /// This stub never raises Alarm, HopperOn, StackerEmpty or StautsUpdate, and raises CountEnd
    /// only from StopCount; the generated wrapper raises each of them when the control fires it.
    /// </summary>
    public event _DCommPointEvents_AlarmEventHandler Alarm;
    public event _DCommPointEvents_CountEndEventHandler CountEnd;
    public event _DCommPointEvents_HopperOnEventHandler HopperOn;
    public event _DCommPointEvents_StackerEmptyEventHandler StackerEmpty;
    public event _DCommPointEvents_StautsUpdateEventHandler StautsUpdate;
    public event EventHandler DblClick;

    /// <summary>
    /// This stub derives from Control and keeps plain properties, so every member answers as soon
    /// as the object is constructed; an aximp-generated wrapper derives from AxHost and throws
    /// InvalidActiveXStateException when a member is used before its ActiveX control is created.
    /// </summary>
    public AxCommPoint()
    {
      // Like the control, the text properties read as empty, never null.
      this.BarCodeLength = String.Empty;
      this.BatchStackerNumber = String.Empty;
      this.Baud = String.Empty;
      this.CurrencyCashList = String.Empty;
      this.CurrencyCode = String.Empty;
      this.CurrencyCodeList = String.Empty;
      this.DataBit = String.Empty;
      this.DepositCounts = String.Empty;
      this.DepositCountsATM = String.Empty;
      this.DepositCountsTLR = String.Empty;
      this.DepositCountsUNFIT = String.Empty;
      this.FileAddress = String.Empty;
      this.FlowControl = String.Empty;
      this.FullStackerNumber = String.Empty;
      this.Parity = String.Empty;
      this.RemainStackerNumber = String.Empty;
      this.StackerStatusNumber = String.Empty;
      this.StopBit = String.Empty;
      this.SubBaud = String.Empty;
      this.SubDataBit = String.Empty;
      this.SubFlowControl = String.Empty;
      this.SubParity = String.Empty;
      this.SubStopBit = String.Empty;
      this.DepositStatus = NO_STATUS;
    } // AxCommPoint

    protected override void OnDoubleClick(EventArgs e)
    {
      base.OnDoubleClick(e);
      if (DblClick != null)
      {
        DblClick(this, e);
      }
    } // OnDoubleClick

    /// <summary>
    /// AboutBox has an empty body here; the generated wrapper passes the call to the control, which
    /// shows its own about box.
    /// </summary>
    public void AboutBox()
    {
    } // AboutBox

    public int DispPropaty()
    {
      return RET_OK;
    } // DispPropaty

    public void DoClick()
    {
      this.OnClick(EventArgs.Empty);
    } // DoClick

    public int InitialFileRead(string pstrFileAddress)
    {
      this.FileAddress = pstrFileAddress;

      return RET_OK;
    } // InitialFileRead

    /// <summary>
    /// No serial port is opened here: any non-empty name succeeds and the status goes to 104.
    /// Handles come from a counter shared with OpenSubDevice, so a first OpenDevice gives 1 and an
    /// OpenSubDevice after it gives 2. The generated wrapper instead passes the port name to the
    /// control.
    /// </summary>
    public int OpenDevice(string bsCommPort, ref int lpMachineState)
    {
      // The handle is the answer; 0 means the port could not be opened.
      if (String.IsNullOrEmpty(bsCommPort))
      {
        return 0;
      }
      m_handle = m_next_handle++;
      this.DepositStatus = DEVICE_ONLINE_WAITING_TRANS;
      lpMachineState = this.DepositStatus;

      return m_handle;
    } // OpenDevice

    public int OpenSubDevice(string bsCommPort, ref int lpMachineState)
    {
      if (String.IsNullOrEmpty(bsCommPort))
      {
        return 0;
      }
      m_sub_handle = m_next_handle++;
      lpMachineState = this.DepositStatus;

      return m_sub_handle;
    } // OpenSubDevice

    public int CloseDevice(int lHandle, ref int lpMachineState)
    {
      if (!IsOpen(lHandle, ref lpMachineState))
      {
        return RET_INVALID_HANDLE;
      }
      m_handle = 0;
      this.DepositStatus = NO_STATUS;
      lpMachineState = this.DepositStatus;

      return RET_OK;
    } // CloseDevice

    public int CloseSubDevice(int lHandle, ref int lpMachineState)
    {
      lpMachineState = this.DepositStatus;
      if (lHandle == 0 || lHandle != m_sub_handle)
      {
        return RET_INVALID_HANDLE;
      }
      m_sub_handle = 0;

      return RET_OK;
    } // CloseSubDevice

    public int ResetDevice(int lHandle, ref int lpMachineState)
    {
      if (!IsOpen(lHandle, ref lpMachineState))
      {
        return RET_INVALID_HANDLE;
      }
      this.DepositStatus = DEVICE_ONLINE_WAITING_TRANS;
      this.DepositCounts = String.Empty;
      lpMachineState = this.DepositStatus;

      return RET_OK;
    } // ResetDevice

    public int StartTransaction(int lHandle, ref int lpMachineState)
    {
      if (!IsOpen(lHandle, ref lpMachineState))
      {
        return RET_INVALID_HANDLE;
      }
      if (this.DepositStatus != DEVICE_ONLINE_WAITING_TRANS)
      {
        return RET_IMPROPER_MACHINE_STATE;
      }
      this.DepositStatus = DEVICE_ONLINE_TRANS_ONLINE;
      lpMachineState = this.DepositStatus;

      return RET_OK;
    } // StartTransaction

    public int EndTransaction(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState)
    {
      int _result;

      _result = GetCounts(lHandle, ref lpsaryDnmCount, ref lpMachineState);
      if (_result != RET_OK)
      {
        return _result;
      }
      this.DepositStatus = DEVICE_TRANS_ENDED;
      lpMachineState = this.DepositStatus;

      return RET_OK;
    } // EndTransaction

    public int CancelTransaction(int lHandle, ref int lpMachineState)
    {
      if (!IsOpen(lHandle, ref lpMachineState))
      {
        return RET_INVALID_HANDLE;
      }
      this.DepositStatus = DEVICE_TRANS_ENDED;
      this.DepositCounts = String.Empty;
      lpMachineState = this.DepositStatus;

      return RET_OK;
    } // CancelTransaction

    public int CurrencyUpdate(int lHandle, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // CurrencyUpdate

    public int StartCount(int lHandle, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // StartCount

    public int StopCount(int lHandle, ref int lpMachineState)
    {
      int _result;

      _result = Plain(lHandle, ref lpMachineState);
      if (_result == RET_OK && CountEnd != null)
      {
        // A count that is stopped ends: the control reports it with CountEnd.
        CountEnd(this, new _DCommPointEvents_CountEndEvent(0));
      }

      return _result;
    } // StopCount

    public int GetCountingState(int lHandle, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // GetCountingState

    public int GetStackerConfigs(int lHandle, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // GetStackerConfigs

    /// <summary>
    /// lConfigNo is ignored here and only the handle is checked; the generated wrapper passes it on
    /// to the control.
    /// </summary>
    public int SetStackerConfig(int lHandle, int lConfigNo, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // SetStackerConfig

    /// <summary>
    /// lsaryBatchNum is ignored here and only the handle is checked; the generated wrapper passes
    /// it on to the control.
    /// </summary>
    public int SetBatchSize(int lHandle, object lsaryBatchNum, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // SetBatchSize

    public int IsHopperEmpty(int lHandle, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // IsHopperEmpty

    public int IsRejectEmpty(int lHandle, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // IsRejectEmpty

    public int IsSuspectEmpty(int lHandle, ref int lpMachineState)
    {
      return Plain(lHandle, ref lpMachineState);
    } // IsSuspectEmpty

    public int GetRemainStacker(int lHandle, ref int lpRemainStacker, ref int lpMachineState)
    {
      lpRemainStacker = this.StackerStatus;

      return Plain(lHandle, ref lpMachineState);
    } // GetRemainStacker

    public int GetCounts(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState)
    {
      if (!IsOpen(lHandle, ref lpMachineState))
      {
        return RET_INVALID_HANDLE;
      }
      // No notes stand in the stand-in: every denomination counts zero.
      lpsaryDnmCount = new int[COUNTS_LENGTH];

      return RET_OK;
    } // GetCounts

    public int GetCancelCounts(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState)
    {
      return GetCounts(lHandle, ref lpsaryDnmCount, ref lpMachineState);
    } // GetCancelCounts

    public int GetCountsATM(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState)
    {
      return GetCounts(lHandle, ref lpsaryDnmCount, ref lpMachineState);
    } // GetCountsATM

    public int GetCountsTLR(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState)
    {
      return GetCounts(lHandle, ref lpsaryDnmCount, ref lpMachineState);
    } // GetCountsTLR

    public int GetCountsUNFIT(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState)
    {
      return GetCounts(lHandle, ref lpsaryDnmCount, ref lpMachineState);
    } // GetCountsUNFIT

    public int GetCountsWithCorrect(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState)
    {
      return GetCounts(lHandle, ref lpsaryDnmCount, ref lpMachineState);
    } // GetCountsWithCorrect

    public int GetEndTransCounts(int lHandle, ref object lpsaryDnmCount, ref int lpMachineState)
    {
      return GetCounts(lHandle, ref lpsaryDnmCount, ref lpMachineState);
    } // GetEndTransCounts

    public int GetRemainBatch(int lHandle, ref object lpsaryDnmCount, ref object lpsaryDenomi, ref object lpsaryBillKind, ref int lpMachineState)
    {
      lpsaryDenomi = new int[COUNTS_LENGTH];
      lpsaryBillKind = new int[COUNTS_LENGTH];

      return GetCounts(lHandle, ref lpsaryDnmCount, ref lpMachineState);
    } // GetRemainBatch

    public int GetSettingData(int lHandle, ref object lpsaryMachineSetting, ref int lpMachineState)
    {
      lpsaryMachineSetting = new string[] { this.Baud, this.DataBit, this.Parity, this.StopBit, this.CurrencyCode };

      return Plain(lHandle, ref lpMachineState);
    } // GetSettingData

    public int GetTicketCount()
    {
      // The stand-in reads no tickets.
      return 0;
    } // GetTicketCount

    /// <summary>
    /// Gives false for any index and leaves the ref arguments unchanged here; the generated wrapper
    /// asks the control.
    /// </summary>
    public bool GetTicketInfo(int lIndex, ref short sAvailable, ref int lSerialNumber, ref string bstrBarCode)
    {
      return false;
    } // GetTicketInfo

    private int Plain(int lHandle, ref int lpMachineState)
    {
      if (!IsOpen(lHandle, ref lpMachineState))
      {
        return RET_INVALID_HANDLE;
      }

      return RET_OK;
    } // Plain

    private bool IsOpen(int lHandle, ref int lpMachineState)
    {
      lpMachineState = this.DepositStatus;

      return lHandle != 0 && lHandle == m_handle;
    } // IsOpen
  } // AxCommPoint
}

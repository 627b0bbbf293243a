namespace Bralavia.Vouchers.Application
{
  // The mobile bank of the cashier session, and the user linked to it when there is one.
  public class MobileBankInformation
  {
    public MobileBankInformation(long MobileBankId, bool IsLinkedToADevice)
    {
      this.MobileBankId = MobileBankId;
      this.IsLinkedToADevice = IsLinkedToADevice;
    }

    public long MobileBankId { get; set; }
    public bool IsLinkedToADevice { get; set; }
    public CashierInformation CashierInformation { get; set; }
    public string MobileBankUserName { get; set; }
    public UserInfo UserInfo { get; set; }
    public bool HasUserInfo { get; set; }
    public bool GpGetRegisterShortfallOnDeposit { get; set; }
  } // MobileBankInformation
}

namespace WELVOLIA.Common
{
  public enum MobileBankDataInput
  {
    CardMode = 0,
    UserId = 1,
  }

  /// <summary>
  /// Value 3 is skipped, so the numbers must not be assumed to be consecutive.
  /// </summary>
  public enum MobileBankLinkDeviceMode
  {
    CardMode = 0,
    DeviceWithSELLEVANInTouch = 1,
    DeviceWithoutSELLEVANInTouch = 2,
    CardModeWithGUIConfig = 4
  }

  public enum MobileBankRechargeType
  {
    None = 0,
    RechargeInEgm = 1,
    RechargeInAccount = 2,
  }

  /// <summary>
  /// New and InProgress are open states; Void, Finished and FinishedInEgm close a recharge.
  /// </summary>
  public enum MobileBankStatusRequestRechare
  {
    None = 0,
    New = 1,
    InProgress = 2,
    Void = 3,
    Finished = 4,
    FinishedInEgm = 5,
    // Names 006 MobileBank uses: a new request waits (PENDING), is taken (ACTIVE), voided (CANCELED), finished (TERMINATED).
    PENDING = New,
    ACTIVE = InProgress,
    CANCELED = Void,
    TERMINATED = Finished,
  }
  public enum MobileBankRechargeintoEGMStatus
  {
    None = 0,
    RechargeInEgmOK = 1,
    RechargeInEgmERROR = 2,
    // Name 006 MobileBank uses.
    OK = RechargeInEgmOK,
  }
  public enum MobileBankStatusExpiredReason
  {
    None = 0,
    Expired = 1,
  }
  /// <summary>
  /// Tells which party cancelled the request, and whether it was the user or a runner.
  /// </summary>
  public enum MobileBankStatusCancelReason
  {
    None = 0,
    CancelledByUser_Request = 1,
    CancelledByUser_CardOut = 2,
    CancelledByRunner = 3,
  }
  public enum MobileBankUserType
  {
    /// <summary>
    /// Kept so that stored values remain readable; new code uses MobileBankLinkDeviceMode.
    /// </summary>
    MobileBankCard = 0,  // Obsolete, now in use MobileBankLinkDeviceMode
    UserDevice = 1,      // Mobile Devide with TOUCH Pinpad
    // The names the 006 vouchers use (numbered after the known ones): a mobile bank linked to a device prints
    // as a generic user of the mobile bank site (ANONYMOUS), otherwise by the user named on the voucher (PERSONAL).
    GenericForMovileBankSite = 2,
    GenericByVoucher = 3,
    ANONYMOUS = GenericForMovileBankSite,
    PERSONAL = GenericByVoucher,
  }
}

namespace WELVOLIA.Common
{
  /// <summary>
  /// Mobile Bank Configuration
  /// </summary>
  public static  class MobileBankConfig
  {
    /// <summary>
    /// Mobile Bank Configuration
    /// </summary>
    private static readonly string GP_GROUP_KEY_MOBILE_BANK_LINK_DEVICE = "Movibank";

    /// <summary>
    /// Mobile Bank Configuration Device
    /// </summary>
    private static readonly string GP_SUBJECT_MOBILE_BANK_LINK_DEVICE = "Device";

    /// <summary>
    /// Mobile Bank Link To Device when not exists
    /// </summary>
    private static readonly MobileBankLinkDeviceMode DEFAULT_LINK_DEVICE_MODE = MobileBankLinkDeviceMode.CardMode;

    /// <summary>
    /// Type to insert Mobile bank
    /// </summary>
    public static readonly AccountType MOBILE_BANK_NEW_ACCOUNT_TYPE = AccountType.ACCOUNT_UNKNOWN;

    /// <summary>
    /// Every property re-reads the general parameter, so a change in configuration takes effect
    /// without a restart.
    /// </summary>
    public static MobileBankLinkDeviceMode MobileBankLinkDeviceMode
    {
      get
      {
        return MobileBankConfig.GetInternalMobileBankLinkDeviceMode();
      }
    }

    /// <summary>
    /// True only for the two device modes; both card modes count as not linked.
    /// </summary>
    public static bool IsMobileBankLinkedToADevice
    {
      get
      {
        MobileBankLinkDeviceMode linkDeviceMode = MobileBankConfig.GetInternalMobileBankLinkDeviceMode();
        return linkDeviceMode == MobileBankLinkDeviceMode.DeviceWithSELLEVANInTouch || linkDeviceMode == MobileBankLinkDeviceMode.DeviceWithoutSELLEVANInTouch;
      }
    }

    public static bool IsCardModeWithConfig
    {
      get
      {
        return MobileBankConfig.GetInternalMobileBankLinkDeviceMode() == MobileBankLinkDeviceMode.CardModeWithGUIConfig;
      }
    }

    /// <summary>
    /// Config is enabled for both device modes and for card mode with GUI config, but not for plain
    /// card mode.
    /// </summary>
    public static bool IsMobileBankConfigEnabled
    {
      get
      {
        MobileBankLinkDeviceMode linkDeviceMode = MobileBankConfig.GetInternalMobileBankLinkDeviceMode();
        return linkDeviceMode == MobileBankLinkDeviceMode.DeviceWithSELLEVANInTouch || linkDeviceMode == MobileBankLinkDeviceMode.DeviceWithoutSELLEVANInTouch || linkDeviceMode == MobileBankLinkDeviceMode.CardModeWithGUIConfig;
      }
    }

    /// <summary>
    /// Trackdata to An Virtual Card
    /// </summary>
    private static readonly string VirtualCardTrackdataToShow = "---";

    /// <summary>
    /// Get trackdata to Virtual Card
    /// </summary>
    public static string GetVirtualCardTrackdataToShow()
    {
      return MobileBankConfig.VirtualCardTrackdataToShow;
    }

    /// <summary>
    /// Get mobile bank configuration
    /// </summary>
    private static MobileBankLinkDeviceMode GetInternalMobileBankLinkDeviceMode()
    {
      try
      {
        return (MobileBankLinkDeviceMode) GeneralParam.GetInt32(MobileBankConfig.GP_GROUP_KEY_MOBILE_BANK_LINK_DEVICE, MobileBankConfig.GP_SUBJECT_MOBILE_BANK_LINK_DEVICE, (int) MobileBankConfig.DEFAULT_LINK_DEVICE_MODE);
      }
      catch (System.Exception)
      {
        return MobileBankLinkDeviceMode.CardMode;
      }
    }
  }
}

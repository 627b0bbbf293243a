/*
 * Carries one terminal's id, fixed at construction, along with its names, an optional money
 * collection id and the collected and refilled denominations.
 */
namespace WELVOLIA.Common.GamingHall
{
  public class TerminalCollectRefill
  {
    private int m_terminal_id;

    #region Constructors

    public TerminalCollectRefill(int TerminalId)
    {
      m_terminal_id = TerminalId;
    }

    #endregion

    #region Properties

    public int TerminalId
    {
      get { return m_terminal_id; }
    }

    public string TerminalName { set; get; }

    public string ProviderName { set; get; }

    public long? MoneyCollectionId { set; get; }

    public TerminalDenominations DenominationsCollect { set; get; }

    public TerminalDenominations DenominationsRefill { set; get; }
    #endregion

    #region Public Methods

    /// <summary>
    /// Shallow copy: both objects share the same TerminalDenominations instances.
    /// </summary>
    public object Clone()
    {
      return base.MemberwiseClone();
    }
    #endregion
  }
}

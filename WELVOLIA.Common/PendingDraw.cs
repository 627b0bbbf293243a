/*
 * Holds a draw id and a POS id, with an optional account id. The account id stays null when the
 * two-argument constructor is used, and both constructors set the ids through the public
 * properties.
 */
namespace WELVOLIA.Common
{
  public class PendingDraw
  {
    private long m_draw_id;

    public long Draw_id
    {
      get { return m_draw_id; }
      set { m_draw_id = value; }
    }

    private long m_pos_id;

    public long Pos_id
    {
      get { return m_pos_id; }
      set { m_pos_id = value; }
    }

    private long? m_account_id;

    public PendingDraw(long DrawId, long PosId)
    {
      Draw_id = DrawId;
      Pos_id = PosId;
      m_account_id = null;
    }

    public PendingDraw(long DrawId, long PosId, long AccountId)
    {
      Draw_id = DrawId;
      Pos_id = PosId;
      m_account_id = AccountId;
    }
  }
}

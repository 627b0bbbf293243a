using System.Windows.Forms;

namespace WELVOLIA.Common
{
  // GamingTablePanel: the panel the gaming table and seat objects are drawn on; the objects repaint it
  // (Invalidate) and clear their outline with its BackColor.
  public class GamingTablePanel : Panel
  {
  } // GamingTablePanel
}

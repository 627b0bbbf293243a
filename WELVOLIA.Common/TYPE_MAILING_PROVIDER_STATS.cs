/*
 * Per-provider figures for a mail report: name, played, won, netwin and terminal count.
 */
using System;

namespace WELVOLIA.Common
{
  public struct TYPE_MAILING_PROVIDER_STATS
  {
    #region "Members"

    public String   name;
    public Currency played;
    public Currency won;
    public Currency netwin;
    public Int32    num_terminals;

    #endregion
  }
}

// GamingTablesTournamentInfoForDisplayOrderingClass: orders the tournaments shown to the cashier by event start, then name (Descending reverses it).
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  /// <summary>
  /// Orders by EventStartDate, then TournamentName in the current culture, then TournamentId, so
  /// two tournaments compare equal only when all three match.
  /// </summary>
  public class GamingTablesTournamentInfoForDisplayOrderingClass : IComparer<GamingTablesTournamentInfoForDisplay>
  {
    private readonly Boolean m_descending;

    public GamingTablesTournamentInfoForDisplayOrderingClass(Boolean Descending)
    {
      m_descending = Descending;
    } // GamingTablesTournamentInfoForDisplayOrderingClass

    public Int32 Compare(GamingTablesTournamentInfoForDisplay X, GamingTablesTournamentInfoForDisplay Y)
    {
      Int32 _result;

      if (X == null || Y == null)
      {
        // Nulls sort first: a null X against a non-null Y gives 0 - 1 = -1, and two nulls give 0.
        _result = (X == null ? 0 : 1) - (Y == null ? 0 : 1);
      }
      else
      {
        _result = X.EventStartDate.CompareTo(Y.EventStartDate);
        if (_result == 0)
        {
          _result = String.Compare(X.TournamentName, Y.TournamentName, StringComparison.CurrentCulture);
        }
        if (_result == 0)
        {
          _result = X.TournamentId.CompareTo(Y.TournamentId);
        }
      }

      // Negating the whole result also moves nulls to the end when Descending is true.
      return m_descending ? -_result : _result;
    } // Compare
  } // GamingTablesTournamentInfoForDisplayOrderingClass
}

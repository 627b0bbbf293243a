/*
 * Maps a row's EntryID, FirstNumber and LastNumber columns onto an Entry; none of them may be
 * DBNull.
 */
using System.Data;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Models;

  public class EntryFactory
  {
    internal static Entry Create(DataRow row)
    {
      return new Entry
      {
        ID = (long)row["EntryID"],
        FirstNumber = (long)row["FirstNumber"],
        LastNumber = (long)row["LastNumber"]
      };
    }
  }
}

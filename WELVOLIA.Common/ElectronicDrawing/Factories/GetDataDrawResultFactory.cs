/*
 * Splits a data set into draw entries from its first table and previous winners from its second;
 * both tables must exist.
 */
using System.Data;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Models;

  public class GetDataDrawResultFactory
  {
    internal static GetDataDrawResult Create(DataSet dt)
    {
      return new GetDataDrawResult
      {
        Entries = DrawExecutionEntryFactory.Create(dt.Tables[0]),
        PreviousWinners = PatronFactory.Create(dt.Tables[1])
      };
    }
  }
}

/*
 * Builds DrawExecution objects in one of two ways. The first is a blank one in Created status,
 * with ID, DrawID and UserID at 0 and Comment null. The second is read from a row's DE_ columns,
 * where a DBNull in any of them fails its cast.
 */
using System.Data;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Bralavia.Constants.Legacy;
  using Models;

  public class DrawExecutionFactory
  {
    internal static DrawExecution Create()
    {
      return new DrawExecution
      {
        Status = ElectronicDrawing.ExecutionDrawStatus.Created
      };
    }

    internal static DrawExecution Create(DataRow row)
    {
      return new DrawExecution
      {
        ID = (long)row["DE_ID"],
        DrawID = (long)row["DE_DRAW_ID"],
        UserID = (int)row["DE_USER_ID"],
        Status = (ElectronicDrawing.ExecutionDrawStatus)row["DE_STATUS"],
        StatusDate = (System.DateTime)row["DE_DATETIME"],
        Comment = (string)row["DE_COMMENT"]
      };
    }
  }
}

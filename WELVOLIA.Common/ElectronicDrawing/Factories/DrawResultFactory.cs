/*
 * Builds DrawResult objects either from a table of entry rows with code Ok, or with a given code
 * and an empty entry list, so Entries is never null. Neither path sets DrawExecutionID, which
 * stays 0.
 */
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Bralavia.Constants.Legacy;
  using Models;

  public class DrawResultFactory
  {
    internal static DrawResult Create(DataTable dt)
    {
      return new DrawResult
      {
        Entries = DrawExecutionEntryFactory.Create(dt),
        Code = ElectronicDrawing.DrawResultCode.Ok
      };
    }

    internal static DrawResult Create(ElectronicDrawing.DrawResultCode drawResultCode)
    {
      return new DrawResult
      {
        Code = drawResultCode,
        Entries = new List<DrawExecutionEntry>()
      };
    }
  }
}

/*
 * Disposable contract that exposes a list of report configurations and checks whether a menu
 * location exists, with separate overloads for single-site and multi-site menus.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.GenericReport
{
  public interface IReportToolConfigOnlyPowerBI : IDisposable
  {
    List<ReportToolConfigOnlyPowerBIDTO> List_reports { get; }
    Boolean ExistLocationMenu(LocationMenu menu);
    Boolean ExistLocationMenu(LocationMenuMultiSite menu);
  }
}

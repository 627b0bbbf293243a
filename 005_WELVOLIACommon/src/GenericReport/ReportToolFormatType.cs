/*
 * Report value formats numbered 1 to 6, with no member at zero.
 */
using System;

namespace WELVOLIA.Common.GenericReport
{
  public enum ReportToolFormatType
  {
    Text = 1,
    Integer = 2,
    Currency = 3,
    CurrencyIso = 4,
    Percentage = 5,
    DateTime = 6,
  }
}

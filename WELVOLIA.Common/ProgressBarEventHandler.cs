/*
 * Progress callback that reports a current count and its maximum.
 */
using System;

namespace WELVOLIA.Common
{
  public delegate void ProgressBarEventHandler(Int32 Count, Int32 Max);

}

/*
 * Base request contract holding only an Int64 RequestId.
 */
using System;

namespace WELVOLIA.Common.OCL.Interface
{
  public interface IOCLRequests
  {
    Int64 RequestId { get; set; }
  }
}

/*
 * Base request contract that carries only a 64-bit RequestId.
 */
using System;

namespace WELVOLIA.Common.OCL.Interface
{
  public interface IOCLRequests
  {
    Int64 RequestId { get; set; }
  }
}

using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Drawings.Application.BusinessLayer.Commands
{
  // NotifyEntriesActivationRequestDto: the request the draw engine takes (notify entries activation request), with the values and callbacks its factory sets.
  public class NotifyEntriesActivationRequestDto
  {
    public long NotificationId { get; set; }
    public Func<int, WELVOLIA.Common.TYPE_GENERIC_REQUEST, string, bool> Send { get; set; }
    public long AccountId { get; set; }
  } // NotifyEntriesActivationRequestDto
}

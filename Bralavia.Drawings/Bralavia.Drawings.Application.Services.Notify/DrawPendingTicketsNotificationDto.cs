using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Drawings.Application.Services.Notify
{
  // DrawPendingTicketsNotificationDto: the data the draw engine hands over (draw pending tickets notification), with the values and callbacks its factory sets.
  public class DrawPendingTicketsNotificationDto
  {
    public long AccountId { get; set; }
    public long DrawId { get; set; }
    public string DrawName { get; set; }
    public long? Id { get; set; }
    public long NewEntries { get; set; }
    public long TotalEntries { get; set; }
  } // DrawPendingTicketsNotificationDto
}

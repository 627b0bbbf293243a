/*
 * Handler signature for OnRowUpdated, passing the sender and ImportEventArgs.
 */
using System;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public delegate void RowUpdatedExtendedEvent(Object sender, ImportEventArgs eventArgs);
}

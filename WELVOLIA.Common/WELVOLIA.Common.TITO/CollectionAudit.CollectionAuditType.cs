// CollectionAudit.CollectionAuditType: the kind of change a COLLECTION_AUDIT row records (CA_STATUS_ID, a
// TinyInt, given as a Byte as Cage_gui passes it beside CA_ACTION_ID).
using System;

namespace WELVOLIA.Common.TITO
{
  public partial class CollectionAudit
  {
    public static class CollectionAuditType
    {
      // Numbered from 1 as the file's other enums are.
      public const Byte CANCEL_TICKET = 1;
    } // CollectionAuditType
  } // CollectionAudit
}

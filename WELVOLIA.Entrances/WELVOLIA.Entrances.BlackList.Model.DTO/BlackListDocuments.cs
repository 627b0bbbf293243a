// A request to the blacklist service, sent as XML: what is asked (Type), the source to refresh and the
// customer's documents.
using System;

namespace WELVOLIA.Entrances.BlackList.Model.DTO
{
  [Serializable]
  public class BlackListDocuments
  {
    public String Type { get; set; }
    public Int32 Source { get; set; }
    public BlackListDocument[] Documents { get; set; }
  } // BlackListDocuments
}

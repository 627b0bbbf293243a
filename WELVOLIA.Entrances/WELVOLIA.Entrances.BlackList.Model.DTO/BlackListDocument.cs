// One entry of a request to the blacklist service: a document type (or a negative request field) and its text.
using System;

namespace WELVOLIA.Entrances.BlackList.Model.DTO
{
  [Serializable]
  public class BlackListDocument
  {
    public Int32 Key { get; set; }
    public String Value { get; set; }
  } // BlackListDocument
}

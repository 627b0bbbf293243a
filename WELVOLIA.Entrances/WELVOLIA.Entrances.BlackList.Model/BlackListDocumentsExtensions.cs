// Turns the customer's documents (type -> number, plus the negative request fields) into the request
// the blacklist service reads.
using System;
using System.Collections.Generic;
using WELVOLIA.Entrances.BlackList.Model.DTO;

namespace WELVOLIA.Entrances.BlackList.Model
{
  public static class BlackListDocumentsExtensions
  {
    public static BlackListDocuments ToBlackListDocuments(this IDictionary<Int32, String> Documents)
    {
      List<BlackListDocument> _documents;

      _documents = new List<BlackListDocument>();
      foreach (KeyValuePair<Int32, String> _document in Documents)
      {
        _documents.Add(new BlackListDocument { Key = _document.Key, Value = _document.Value });
      }

      return new BlackListDocuments { Documents = _documents.ToArray() };
    } // ToBlackListDocuments
  } // BlackListDocumentsExtensions
}

// Answer of a blacklist source for a customer's documents: whether entries were found, and which.
using System;

namespace WELVOLIA.Entrances.BlackList.Model.DTO
{
  [Serializable]
  public class BlackListServiceResult
  {
    public Boolean FoundResults { get; set; }
    public CustomersResult[] Results { get; set; }
    public Int32 Count { get; set; }
  } // BlackListServiceResult
}

//------------------------------------------------------------------------------
// 
//   MODULE NAME:   CardNumber.cs
// 
//   DESCRIPTION : Class to card number functions
// 
//------------------------------------------------------------------------------

using System.Data.SqlClient;

using WELVOLIA.Common;
using Bralavia.Database;

namespace WELVOLIA.CommonA
{
  /// <summary>
  /// Inherits all card number behaviour from the base class and adds nothing.
  /// </summary>
  public class CardNumber : WELVOLIA.Common.CardNumber
  {
  }
}

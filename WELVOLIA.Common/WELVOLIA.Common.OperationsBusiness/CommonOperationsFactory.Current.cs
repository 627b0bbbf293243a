// CommonOperationsFactory.Create(): the operations factory of the cashier session the running cashier
// works in (CommonCashierInformation), for callers that book on the current session.
using System;
using WELVOLIA.Common.OperationsBusiness.Interfaces;

namespace WELVOLIA.Common.OperationsBusiness
{
  public static partial class CommonOperationsFactory
  {
    public static IOperationsFactory Create()
    {
      return Create(CommonCashierInformation.SessionId);
    } // Create
  } // CommonOperationsFactory
}

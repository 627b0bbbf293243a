// ICustomerCardPrice: the card prices of all customer levels, as their callers copy and dispose them.
using System;

namespace WELVOLIA.Common.CustomerCardPrice
{
  public interface ICustomerCardPrice : IDisposable
  {
    ICustomerCardPrice Clone();
  } // ICustomerCardPrice
}

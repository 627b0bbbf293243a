namespace Bralavia.Vouchers.Application
{
  // Delegate: a function of one argument the voucher factory calls back (e.g. an external code of an id).
  public delegate TResult Func3<T, TResult>(T Arg);
}

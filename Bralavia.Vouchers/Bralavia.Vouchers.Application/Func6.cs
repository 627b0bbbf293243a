namespace Bralavia.Vouchers.Application
{
  // Delegate: a function of one argument the voucher factory calls back (e.g. a cash desk draw setting).
  public delegate TResult Func6<T, TResult>(T Arg);
}

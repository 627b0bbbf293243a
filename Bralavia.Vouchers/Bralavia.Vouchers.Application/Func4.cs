namespace Bralavia.Vouchers.Application
{
  // Delegate: a function of four arguments the voucher factory calls back (e.g. the validation number format).
  public delegate TResult Func4<T1, T2, T3, T4, TResult>(T1 Arg1, T2 Arg2, T3 Arg3, T4 Arg4);
}

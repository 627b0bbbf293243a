namespace Bralavia.Vouchers.Application
{
  // Delegate: a function of eight arguments the voucher factory calls back (e.g. the taxes HTML).
  public delegate TResult Func5<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(T1 Arg1, T2 Arg2, T3 Arg3, T4 Arg4, T5 Arg5, T6 Arg6, T7 Arg7, T8 Arg8);
}

namespace Bralavia.Vouchers.Application
{
  // Delegate: a function of one argument the voucher factory calls back (e.g. a document type name).
  public delegate TResult Func<T, TResult>(T Arg);
}

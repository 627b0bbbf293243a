/*
 * Declares a one-argument, result-returning delegate with in/out variance, shaped like
 * System.Func.
 */
namespace WELVOLIA.Common
{
    public delegate TResult Func<in T, out TResult>(T Arg);
}

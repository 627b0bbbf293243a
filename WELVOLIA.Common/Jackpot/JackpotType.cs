/*
 * Declares an empty internal class with no members or behavior.
 */
namespace WELVOLIA.Common.Jackpot
{
    internal class JackpotType
    {
    }
}

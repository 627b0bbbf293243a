/*
 * Pairs a numeric hot seat level with its display name.
 */
namespace WELVOLIA.Common.Jackpot
{
    public class HotSeatLevels
    {
        public int HSLevel { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Wraps an integer array of terminals in a single settable property.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
    public class ProviderList
    {
        public int[] Terminals { get; set; }
    }
}

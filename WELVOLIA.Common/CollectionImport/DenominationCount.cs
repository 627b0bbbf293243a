/*
 * Serializable pair of a denomination value and its count, both zeroed by the constructor.
 */
using System;

namespace WELVOLIA.Common.CollectionImport
{
    [Serializable]
    public class DenominationCount
    {
        //Members 
        public Decimal    Denomination;
        public Int64      Count;

        public DenominationCount()
        {
            Denomination = 0;
            Count        = 0;
        }
    }
}

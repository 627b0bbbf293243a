/*
 * Carries an operation preview as an HTML string plus a map of named decimal values.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.OCL.Definitions
{
    public class OCLOperationPreview
    {
        public String HTML;

        public Dictionary<String, Decimal> Fields;

    } // OCLOperationPreview

} // WELVOLIA.Common.OCL.Definitions

/*
 * Base for export rows: ToCSV turns every property that TypeDescriptor reports into one
 * semicolon-separated line, and GetIvaType maps invoice types to VAT codes used by invoice rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVOLIA.Common.IFS.Abstract
{
    public abstract class IFSResult
    {
        public string ToCSV()
        {
            object sourceOfProperties = this;
            // Column order is the order TypeDescriptor returns the properties, so the property
            // order of each subclass sets the CSV layout.
            System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(sourceOfProperties);

            System.ComponentModel.PropertyDescriptor[] propertyArray = new System.ComponentModel.PropertyDescriptor[properties.Count];
            properties.CopyTo(propertyArray, 0);

            List<string> cosas = new List<string>();
            foreach (System.ComponentModel.PropertyDescriptor pd in propertyArray)
            {
                // A null property becomes an empty field, so unset columns keep their position.
                cosas.Add(pd.GetValue(sourceOfProperties) == null ? string.Empty : pd.GetValue(sourceOfProperties).ToString());
            }

            return string.Join(";", cosas.ToArray());
        }

        /// <summary>
        /// REC1 and RECEF map to LA, REC6 and RECIN to LD, and any other value, including null, to
        /// LJ; the comparison is case-sensitive.
        /// </summary>
        public string GetIvaType(Int32 payment_method, string invoice_type)
        {
            string iva_type = string.Empty;

            if (invoice_type == "REC1" || invoice_type == "RECEF") { iva_type = "LA"; }
            else if (invoice_type == "REC6" || invoice_type == "RECIN") { iva_type = "LD"; }
            else { iva_type = "LJ"; }

            return iva_type;
        }
    }
}

/*
 * Holds the column name, description, property name, type and current value read from one
 * attributed property. ObjectHelper.GetFields builds these through the factory, which only copies
 * its five arguments into a new instance.
 */
using System;

namespace WELVOLIA.Common.Utilities
{
    public class DataBaseFieldResource
    {
        public String ColumnName { get; set; }
        public String Description { get; set; }
        public String PropertyName { get; set; }
        public Type DataType { get; set; }
        public Object ObjectValue { get; set; }
        
        public DataBaseFieldResource()
        {

        }
    }

    public class DataBaseFieldResourceFactory
    {
        public static DataBaseFieldResource Create(String columnName, String description, String propertyName, Type dataType, Object objectValue)
        {
            return new DataBaseFieldResource() { ColumnName = columnName, Description = description, PropertyName = propertyName, DataType = dataType, ObjectValue = objectValue };
        }
    }
}

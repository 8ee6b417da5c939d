using System;
using System.Data;

namespace WirelessWizard
{
    /// <summary>
    /// Attribute/value pairs of an access point, as the console shows them in its grid.
    /// </summary>
    public class AttributeValue : DataSet
    {
        private DSAttrValueDataTable tableDSAttrValue;

        public AttributeValue()
        {
            DataSetName = "AttributeValue";
            tableDSAttrValue = new DSAttrValueDataTable();
            Tables.Add(tableDSAttrValue);
        }

        public DSAttrValueDataTable DSAttrValue
        {
            get { return tableDSAttrValue; }
        }

        /// <summary>
        /// The column names here must match the names the row properties index by.
        /// </summary>
        public class DSAttrValueDataTable : DataTable
        {
            public DSAttrValueDataTable()
                : base("DSAttrValue")
            {
                Columns.Add("Attribute", typeof(string));
                Columns.Add("Value", typeof(string));
            }

            public DSAttrValueRow NewDSAttrValueRow()
            {
                // The cast holds because NewRowFromBuilder always builds a DSAttrValueRow.
                return (DSAttrValueRow)NewRow();
            }

            public void AddDSAttrValueRow(DSAttrValueRow row)
            {
                Rows.Add(row);
            }

            /// <summary>
            /// Overridden so that Clone and Copy produce this typed table instead of a plain
            /// DataTable.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new DSAttrValueDataTable();
            }

            /// <summary>
            /// Lets the row arrays the table builds be of type DSAttrValueRow.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(DSAttrValueRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DSAttrValueRow(builder);
            }
        }

        public class DSAttrValueRow : DataRow
        {
            internal DSAttrValueRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string Attribute
            {
                get { return IsNull("Attribute") ? null : (string)this["Attribute"]; }
                // Null is stored as DBNull and the getter maps it back, so null round-trips.
                set { this["Attribute"] = (object)value ?? DBNull.Value; }
            }

            public string Value
            {
                get { return IsNull("Value") ? null : (string)this["Value"]; }
                set { this["Value"] = (object)value ?? DBNull.Value; }
            }
        }
    }
}

using System;
using System.Data;

namespace WirelessNetworks
{
    /// <summary>
    /// The stations associated with the access points, one row each, as the console lists them.
    /// </summary>
    public class DataSetAssociationInformation : DataSet
    {
        private DataTableAssocationDataTable tableDataTableAssocation;

        public DataSetAssociationInformation()
        {
            DataSetName = "DataSetAssociationInformation";
            // ReadXml and WriteXml match elements by table and column name, spelling included.
            // Renaming DataTableAssocation or its columns stops XML written earlier from loading
            // into it.
            tableDataTableAssocation = new DataTableAssocationDataTable();
            Tables.Add(tableDataTableAssocation);
        }

        public DataTableAssocationDataTable DataTableAssocation
        {
            get { return tableDataTableAssocation; }
        }

        public class DataTableAssocationDataTable : DataTable
        {
            public DataTableAssocationDataTable()
                : base("DataTableAssocation")
            {
                Columns.Add("SSID", typeof(string));
                Columns.Add("IPAddress", typeof(string));
                Columns.Add("MacAddress", typeof(string));
            }

            public int Count
            {
                get { return Rows.Count; }
            }

            public DataTableAssocationRow NewDataTableAssocationRow()
            {
                // The cast holds because NewRowFromBuilder below builds every row of this table as
                // a DataTableAssocationRow.
                return (DataTableAssocationRow)NewRow();
            }

            public void AddDataTableAssocationRow(DataTableAssocationRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                // Lets Clone and Copy return this typed table instead of a plain DataTable.
                return new DataTableAssocationDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(DataTableAssocationRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DataTableAssocationRow(builder);
            }
        }

        public class DataTableAssocationRow : DataRow
        {
            internal DataTableAssocationRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string SSID
            {
                get { return IsNull("SSID") ? null : (string)this["SSID"]; }
                // Null is stored as DBNull, which the getter turns back into null, so an unset
                // column and one set to null read the same.
                set { this["SSID"] = (object)value ?? DBNull.Value; }
            }

            public string IPAddress
            {
                get { return IsNull("IPAddress") ? null : (string)this["IPAddress"]; }
                set { this["IPAddress"] = (object)value ?? DBNull.Value; }
            }

            public string MacAddress
            {
                get { return IsNull("MacAddress") ? null : (string)this["MacAddress"]; }
                set { this["MacAddress"] = (object)value ?? DBNull.Value; }
            }
        }
    }
}

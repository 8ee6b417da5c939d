using System;
using System.Collections;
using System.Data;

namespace WirelessNetworks
{
    /// <summary>
    /// The console's client records, kept as XML: the stations allowed to get keys (DTAllowedClients)
    /// and the user accounts that may ask for them (DTUserPassword). A string column that holds no
    /// value reads as null. A new client row starts with KeyUpdated false, ValidFutureKeys 0 and
    /// FutureSettingLimit -1 (no limit).
    /// </summary>
    public class DataSetClientInfo : DataSet
    {
        private DTAllowedClientsDataTable tableDTAllowedClients;
        private DTUserPasswordDataTable tableDTUserPassword;

        public DataSetClientInfo()
        {
            DataSetName = "DataSetClientInfo";
            tableDTAllowedClients = new DTAllowedClientsDataTable();
            Tables.Add(tableDTAllowedClients);
            tableDTUserPassword = new DTUserPasswordDataTable();
            Tables.Add(tableDTUserPassword);
        }

        public DTAllowedClientsDataTable DTAllowedClients
        {
            get { return tableDTAllowedClients; }
        }

        public DTUserPasswordDataTable DTUserPassword
        {
            get { return tableDTUserPassword; }
        }

        public class DTAllowedClientsDataTable : DataTable, IEnumerable
        {
            public DTAllowedClientsDataTable()
                : base("DTAllowedClients")
            {
                Columns.Add("MacAddress", typeof(string));
                Columns.Add("IPAddress", typeof(string));
                Columns.Add("KeyUpdated", typeof(bool)).DefaultValue = false;
                // No relation ties this Username to DTUserPassword, so a client row may name a
                // user that has no account row.
                Columns.Add("Username", typeof(string));
                Columns.Add("ValidFutureKeys", typeof(int)).DefaultValue = 0;
                // Unlike the other value columns, TimeOfUpdate has no default, so it stays DBNull
                // until it is set.
                Columns.Add("TimeOfUpdate", typeof(DateTime));
                Columns.Add("FutureSettingLimit", typeof(int)).DefaultValue = -1;
                Columns.Add("AssociatedAP", typeof(string));
            }

            public int Count
            {
                get { return Rows.Count; }
            }

            public IEnumerator GetEnumerator()
            {
                // Rows marked Deleted stay in Rows until AcceptChanges, so this yields them too,
                // and reading their fields throws.
                return Rows.GetEnumerator();
            }

            public DTAllowedClientsRow NewDTAllowedClientsRow()
            {
                // The cast holds because NewRowFromBuilder creates a DTAllowedClientsRow. A new
                // row already carries the column defaults.
                return (DTAllowedClientsRow)NewRow();
            }

            public void AddDTAllowedClientsRow(DTAllowedClientsRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                // Makes Clone and Copy return the typed table, so they keep its typed rows.
                return new DTAllowedClientsDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(DTAllowedClientsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DTAllowedClientsRow(builder);
            }
        }

        public class DTAllowedClientsRow : DataRow
        {
            internal DTAllowedClientsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string MacAddress
            {
                get { return IsNull("MacAddress") ? null : (string)this["MacAddress"]; }
                set { this["MacAddress"] = (object)value ?? DBNull.Value; }
            }

            public string IPAddress
            {
                get { return IsNull("IPAddress") ? null : (string)this["IPAddress"]; }
                set { this["IPAddress"] = (object)value ?? DBNull.Value; }
            }

            public bool KeyUpdated
            {
                // Read without a null check. The column default keeps new rows valid, but a DBNull
                // stored in the column makes the cast throw InvalidCastException.
                get { return (bool)this["KeyUpdated"]; }
                set { this["KeyUpdated"] = value; }
            }

            public string Username
            {
                get { return IsNull("Username") ? null : (string)this["Username"]; }
                set { this["Username"] = (object)value ?? DBNull.Value; }
            }

            public int ValidFutureKeys
            {
                get { return (int)this["ValidFutureKeys"]; }
                set { this["ValidFutureKeys"] = value; }
            }

            public DateTime TimeOfUpdate
            {
                // Throws InvalidCastException on a row whose TimeOfUpdate was never set, since the
                // column has no default.
                get { return (DateTime)this["TimeOfUpdate"]; }
                set { this["TimeOfUpdate"] = value; }
            }

            public int FutureSettingLimit
            {
                get { return (int)this["FutureSettingLimit"]; }
                set { this["FutureSettingLimit"] = value; }
            }

            public string AssociatedAP
            {
                get { return IsNull("AssociatedAP") ? null : (string)this["AssociatedAP"]; }
                set { this["AssociatedAP"] = (object)value ?? DBNull.Value; }
            }
        }

        public class DTUserPasswordDataTable : DataTable, IEnumerable
        {
            /// <summary>
            /// This table has no typed NewRow or Add helpers. Rows are made with NewRow and added
            /// through Rows, and they still come out as DTUserPasswordRow through
            /// NewRowFromBuilder.
            /// </summary>
            public DTUserPasswordDataTable()
                : base("DTUserPassword")
            {
                Columns.Add("Username", typeof(string));
                Columns.Add("Password", typeof(string));
            }

            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            protected override DataTable CreateInstance()
            {
                return new DTUserPasswordDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(DTUserPasswordRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DTUserPasswordRow(builder);
            }
        }

        public class DTUserPasswordRow : DataRow
        {
            internal DTUserPasswordRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string Username
            {
                get { return IsNull("Username") ? null : (string)this["Username"]; }
                set { this["Username"] = (object)value ?? DBNull.Value; }
            }

            public string Password
            {
                get { return IsNull("Password") ? null : (string)this["Password"]; }
                set { this["Password"] = (object)value ?? DBNull.Value; }
            }
        }
    }
}

using System;
using System.Collections;
using System.Data;

namespace EncDec
{
	/// <summary>
	/// Typed DataSet of the WLAN settings: the console keeps it in its settings file and sends it whole to the stations,
	/// which read it back with ReadXml. Tables and columns are written as elements named as below.
	/// </summary>
	public class DataSetWlanSettings : DataSet
	{
		private DTWlanSettingDataTable tableDTWlanSetting;
		private DTCurrentSettingsDataTable tableDTCurrentSettings;

		public DataSetWlanSettings()
		{
			DataSetName="DataSetWlanSettings";
			tableDTWlanSetting=new DTWlanSettingDataTable();
			tableDTCurrentSettings=new DTCurrentSettingsDataTable();
			Tables.Add(tableDTWlanSetting);
			Tables.Add(tableDTCurrentSettings);
		}

		public DTWlanSettingDataTable DTWlanSetting
		{
			get{ return tableDTWlanSetting;}
		}

		public DTCurrentSettingsDataTable DTCurrentSettings
		{
			get{ return tableDTCurrentSettings;}
		}

		public class DTWlanSettingDataTable : DataTable, IEnumerable
		{
			public DTWlanSettingDataTable() : base("DTWlanSetting")
			{
				Columns.Add("SSID",typeof(string));
				Columns.Add("Key",typeof(string));
				Columns.Add("SwitchTime",typeof(DateTime));
				Columns.Add("AuthType",typeof(string));
				Columns.Add("Cipher",typeof(string));
				Columns.Add("MacAddress",typeof(string));
			}

			public int Count
			{
				get{ return Rows.Count;}
			}

			public DTWlanSettingRow this[int index]
			{
				// Throws IndexOutOfRangeException for an index outside 0 to Count - 1. The cast
				// holds because NewRowFromBuilder makes every row a DTWlanSettingRow.
				get{ return (DTWlanSettingRow)Rows[index];}
			}

			public DTWlanSettingRow NewDTWlanSettingRow()
			{
				return (DTWlanSettingRow)NewRow();
			}

			public void AddDTWlanSettingRow(DTWlanSettingRow row)
			{
				Rows.Add(row);
			}

			public void RemoveDTWlanSettingRow(DTWlanSettingRow row)
			{
				// Remove takes the row out at once and detaches it, rather than marking it
				// Deleted, so no pending change is left for it.
				Rows.Remove(row);
			}

			public IEnumerator GetEnumerator()
			{
				// Rows marked Deleted but not yet accepted are enumerated too, and reading their
				// fields throws.
				return Rows.GetEnumerator();
			}

			protected override DataTable CreateInstance()
			{
				return new DTWlanSettingDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new DTWlanSettingRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(DTWlanSettingRow);
			}
		}

		public class DTCurrentSettingsDataTable : DataTable
		{
			public DTCurrentSettingsDataTable() : base("DTCurrentSettings")
			{
				Columns.Add("SSID",typeof(string));
				Columns.Add("Key",typeof(string));
				Columns.Add("AuthType",typeof(string));
				Columns.Add("Cipher",typeof(string));
				Columns.Add("SwitchTime",typeof(DateTime));
				// New rows start with both flags false and both counts 0. SwitchTime and the
				// string columns start as DBNull.
				Columns.Add("AutoGenKey",typeof(bool)).DefaultValue=false;
				Columns.Add("AutoGenSSID",typeof(bool)).DefaultValue=false;
				Columns.Add("UpdateIntervalInMinutes",typeof(int)).DefaultValue=0;
				Columns.Add("NumberOfSettings",typeof(int)).DefaultValue=0;
				Columns.Add("SSIDHeader",typeof(string));
			}

			public int Count
			{
				get{ return Rows.Count;}
			}

			public DTCurrentSettingsRow NewDTCurrentSettingsRow()
			{
				return (DTCurrentSettingsRow)NewRow();
			}

			public void AddDTCurrentSettingsRow(DTCurrentSettingsRow row)
			{
				Rows.Add(row);
			}

			protected override DataTable CreateInstance()
			{
				return new DTCurrentSettingsDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new DTCurrentSettingsRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(DTCurrentSettingsRow);
			}
		}

		public class DTWlanSettingRow : DataRow
		{
			internal DTWlanSettingRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string SSID
			{
				get{ return GetString(this,"SSID");}
				set{ this["SSID"]=value;}
			}

			public string Key
			{
				get{ return GetString(this,"Key");}
				set{ this["Key"]=value;}
			}

			public DateTime SwitchTime
			{
				// Throws InvalidCastException while the column holds DBNull. The column has no
				// default, so a new row must get a SwitchTime before this is read.
				get{ return (DateTime)this["SwitchTime"];}
				set{ this["SwitchTime"]=value;}
			}

			public string AuthType
			{
				get{ return GetString(this,"AuthType");}
				set{ this["AuthType"]=value;}
			}

			public string Cipher
			{
				get{ return GetString(this,"Cipher");}
				set{ this["Cipher"]=value;}
			}

			public string MacAddress
			{
				get{ return GetString(this,"MacAddress");}
				set{ this["MacAddress"]=value;}
			}
		}

		public class DTCurrentSettingsRow : DataRow
		{
			internal DTCurrentSettingsRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string SSID
			{
				get{ return GetString(this,"SSID");}
				set{ this["SSID"]=value;}
			}

			public string Key
			{
				get{ return GetString(this,"Key");}
				set{ this["Key"]=value;}
			}

			public string AuthType
			{
				get{ return GetString(this,"AuthType");}
				set{ this["AuthType"]=value;}
			}

			public string Cipher
			{
				get{ return GetString(this,"Cipher");}
				set{ this["Cipher"]=value;}
			}

			public DateTime SwitchTime
			{
				// As in DTWlanSettingRow, this throws until SwitchTime has been set.
				get{ return (DateTime)this["SwitchTime"];}
				set{ this["SwitchTime"]=value;}
			}

			public bool AutoGenKey
			{
				// Safe on new rows through the column default, but throws if the column is set to
				// DBNull.
				get{ return (bool)this["AutoGenKey"];}
				set{ this["AutoGenKey"]=value;}
			}

			public bool AutoGenSSID
			{
				get{ return (bool)this["AutoGenSSID"];}
				set{ this["AutoGenSSID"]=value;}
			}

			public int UpdateIntervalInMinutes
			{
				get{ return (int)this["UpdateIntervalInMinutes"];}
				set{ this["UpdateIntervalInMinutes"]=value;}
			}

			public int NumberOfSettings
			{
				get{ return (int)this["NumberOfSettings"];}
				set{ this["NumberOfSettings"]=value;}
			}

			public string SSIDHeader
			{
				get{ return GetString(this,"SSIDHeader");}
				set{ this["SSIDHeader"]=value;}
			}
		}

		// a string column not set reads as null
		internal static string GetString(DataRow row, string column)
		{
			// NetSetting's rows use this helper as well, so a change here also changes how their
			// strings read.
			return row.IsNull(column) ? null : (string)row[column];
		}
	}
}

using System;
using System.Collections;
using System.Data;

namespace EncDec
{
	/// <summary>
	/// Typed DataSet of the console's network file: NetSettings holds the subnets (SubNet), each subnet its access points (AP).
	/// The rows are nested in the XML through the hidden id columns of the two relations.
	/// </summary>
	public class NetSetting : DataSet
	{
		private NetSettingsDataTable tableNetSettings;
		private SubNetDataTable tableSubNet;
		private APDataTable tableAP;
		private DataRelation relationNetSettings_SubNet;
		private DataRelation relationSubNet_AP;

		public NetSetting()
		{
			DataSetName="NetSetting";
			tableNetSettings=new NetSettingsDataTable();
			tableSubNet=new SubNetDataTable();
			tableAP=new APDataTable();
			Tables.Add(tableNetSettings);
			Tables.Add(tableSubNet);
			Tables.Add(tableAP);
			// Relations.Add also puts a unique constraint on the parent id and a foreign key
			// constraint on the child id. It needs the id columns that the table constructors
			// above have already added.
			relationNetSettings_SubNet=Relations.Add("NetSettings_SubNet",tableNetSettings.Columns["NetSettings_Id"],tableSubNet.Columns["NetSettings_Id"]);
			// Nested writes each SubNet inside its NetSettings element. Because the id columns are
			// hidden, this nesting is the only link kept in the XML, and ReadXml rebuilds the ids
			// from it.
			relationNetSettings_SubNet.Nested=true;
			relationSubNet_AP=Relations.Add("SubNet_AP",tableSubNet.Columns["SubNet_Id"],tableAP.Columns["SubNet_Id"]);
			relationSubNet_AP.Nested=true;
		}

		public NetSettingsDataTable NetSettings
		{
			get{ return tableNetSettings;}
		}

		public SubNetDataTable SubNet
		{
			get{ return tableSubNet;}
		}

		public APDataTable AP
		{
			get{ return tableAP;}
		}

		/// <summary>
		/// Hidden columns are not written as elements. A key column numbers rows from 0 in steps of
		/// 1, so the first three subnets get SubNet_Id 0, 1 and 2. A foreign id (key false) stays
		/// nullable, so a row without a parent is allowed.
		/// </summary>
		private static DataColumn AddIdColumn(DataTable table, string name, bool key)
		{
			DataColumn c=table.Columns.Add(name,typeof(int));
			c.ColumnMapping=MappingType.Hidden;
			if(key)
			{
				c.AutoIncrement=true;
				c.AllowDBNull=false;
				c.Unique=true;
			}
			return c;
		}

		public class NetSettingsDataTable : DataTable, IEnumerable
		{
			public NetSettingsDataTable() : base("NetSettings")
			{
				// NetSettings holds no data column. Its rows only group the subnets.
				AddIdColumn(this,"NetSettings_Id",true);
			}

			public int Count
			{
				get{ return Rows.Count;}
			}

			public NetSettingsRow NewNetSettingsRow()
			{
				return (NetSettingsRow)NewRow();
			}

			public void AddNetSettingsRow(NetSettingsRow row)
			{
				Rows.Add(row);
			}

			public IEnumerator GetEnumerator()
			{
				return Rows.GetEnumerator();
			}

			protected override DataTable CreateInstance()
			{
				return new NetSettingsDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new NetSettingsRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(NetSettingsRow);
			}
		}

		public class SubNetDataTable : DataTable
		{
			public SubNetDataTable() : base("SubNet")
			{
				Columns.Add("Name",typeof(string));
				AddIdColumn(this,"SubNet_Id",true);
				AddIdColumn(this,"NetSettings_Id",false);
			}

			public SubNetRow NewSubNetRow()
			{
				return (SubNetRow)NewRow();
			}

			public void AddSubNetRow(SubNetRow row)
			{
				Rows.Add(row);
			}

			protected override DataTable CreateInstance()
			{
				return new SubNetDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new SubNetRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(SubNetRow);
			}
		}

		public class APDataTable : DataTable
		{
			public APDataTable() : base("AP")
			{
				Columns.Add("Name",typeof(string));
				Columns.Add("Class",typeof(string));
				// The column name, spelled as it is, is the XML element name, so renaming it stops
				// existing files from loading this value.
				Columns.Add("IPAdress",typeof(string));
				Columns.Add("UserName",typeof(string));
				Columns.Add("Password",typeof(string));
				AddIdColumn(this,"SubNet_Id",false);
			}

			public APRow NewAPRow()
			{
				return (APRow)NewRow();
			}

			public void AddAPRow(APRow row)
			{
				Rows.Add(row);
			}

			protected override DataTable CreateInstance()
			{
				return new APDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new APRow(builder);
			}

			protected override Type GetRowType()
			{
				return typeof(APRow);
			}
		}

		public class NetSettingsRow : DataRow
		{
			internal NetSettingsRow(DataRowBuilder rb) : base(rb)
			{
			}

			public SubNetRow[] GetSubNetRows()
			{
				// The typed cast works because GetRowType makes GetChildRows build a SubNetRow
				// array. The relation is looked up by the name given in the constructor, so the
				// two strings must match.
				return (SubNetRow[])GetChildRows(Table.ChildRelations["NetSettings_SubNet"]);
			}
		}

		public class SubNetRow : DataRow
		{
			internal SubNetRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Name
			{
				get{ return DataSetWlanSettings.GetString(this,"Name");}
				set{ this["Name"]=value;}
			}

			public NetSettingsRow NetSettingsRow
			{
				// Null when the row has no parent. The setter copies the parent's id into this
				// row's NetSettings_Id.
				get{ return (NetSettingsRow)GetParentRow(Table.ParentRelations["NetSettings_SubNet"]);}
				set{ SetParentRow(value,Table.ParentRelations["NetSettings_SubNet"]);}
			}

			public APRow[] GetAPRows()
			{
				return (APRow[])GetChildRows(Table.ChildRelations["SubNet_AP"]);
			}
		}

		public class APRow : DataRow
		{
			internal APRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Name
			{
				get{ return DataSetWlanSettings.GetString(this,"Name");}
				set{ this["Name"]=value;}
			}

			public string Class
			{
				get{ return DataSetWlanSettings.GetString(this,"Class");}
				set{ this["Class"]=value;}
			}

			public string IPAdress
			{
				get{ return DataSetWlanSettings.GetString(this,"IPAdress");}
				set{ this["IPAdress"]=value;}
			}

			public string UserName
			{
				get{ return DataSetWlanSettings.GetString(this,"UserName");}
				set{ this["UserName"]=value;}
			}

			public string Password
			{
				get{ return DataSetWlanSettings.GetString(this,"Password");}
				set{ this["Password"]=value;}
			}

			public SubNetRow SubNetRow
			{
				// Null for an AP whose SubNet_Id is not set.
				get{ return (SubNetRow)GetParentRow(Table.ParentRelations["SubNet_AP"]);}
				set{ SetParentRow(value,Table.ParentRelations["SubNet_AP"]);}
			}
		}
	}
}

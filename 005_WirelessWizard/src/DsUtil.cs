/*
 * Formats the contents of a DataSet as aligned text lines and sends them to Spy.Dump, and reads,
 * writes or appends DataSets as XML, logging errors through Spy. Dumping works in three stages:
 * column widths are measured from captions and cell text, each width becomes a right-aligned
 * composite format string, and rows are printed after a bracketed index. The row printer then
 * recurses through each table's child relations with deeper indentation. The helpers clear and
 * refill caller-supplied ArrayLists in column order, holding boxed ints or strings, so lists
 * passed between them must keep that order.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;
using WirelessWizard;

namespace WirelessWizard
{
    public class DsUtil
    {
        /// <summary>
        /// Added once per nesting level in DumpRow, so each child table shifts two more spaces to
        /// the right for every relation followed.
        /// </summary>
        static private string INDENT = "  ";
        /// <summary>
        /// Placed before every column, including the first, in both caption and data lines, which
        /// keeps captions and cells aligned.
        /// </summary>
        static private string COL_GAP = "  ";

        private DsUtil() { }


        /***********************/
        // Misc. Public Methods
        /***********************/

        public static void GetColumnCaptionWidths(DataTable table, ArrayList widths)
        {
            // Previous contents are discarded; afterwards entry c holds the caption length of
            // column c as a boxed int.
            widths.Clear();
            DataColumnCollection columns = table.Columns;
            int numCols = columns.Count;
            for (int c = 0; c < numCols; c++)
                widths.Add(columns[c].Caption.Length);
        }

        /// <summary>
        /// Finds the longest cell text per column. A table with no rows yields all zeros, and a
        /// DBNull cell counts as length 0 because its ToString is empty.
        /// </summary>
        public static void GetColumnDataWidths(DataTable table, ArrayList widths)
        {
            // Get column count
            int numCols = table.Columns.Count;

            // Setup one zero element in the ArrayList for each column
            widths.Clear();
            // Seeding with zeros lets the loop below compare and replace by index without checking
            // whether an entry exists.
            for (int i = 0; i < numCols; i++)
                widths.Add(0);

            // Determine the max data width of each column
            DataRowCollection rows = table.Rows;
            int numRows = rows.Count;
            for (int i = 0; i < numRows; i++)
            {
                DataRow row = rows[i];
                object[] cells = row.ItemArray;
                for (int c = 0; c < numCols; c++)
                {
                    int colWidth = cells[c].ToString().Length;
                    if (colWidth > (int)widths[c])
                        widths[c] = colWidth;
                }
            }
        }

        /// <summary>
        /// Takes the larger of caption width and data width per column, so padding fits both. For
        /// example, caption "SSID" (4) with longest value "office-2g" (9) gives 9.
        /// </summary>
        public static void GetColumnWidths(DataTable table, ArrayList widths)
        {
            ArrayList captionWidths = new ArrayList();
            ArrayList dataWidths = new ArrayList();
            GetColumnCaptionWidths(table, captionWidths);
            GetColumnDataWidths(table, dataWidths);

            widths.Clear();
            // Both lists were filled from the same table's columns, so their counts match.
            int numCols = captionWidths.Count;
            for (int c = 0; c < numCols; c++)
            {
                int capWidth = (int)captionWidths[c];
                int dataWidth = (int)dataWidths[c];
                widths.Add(dataWidth > capWidth ? dataWidth : capWidth);
            }
        }

        public static void GetColumnCaptions(DataTable table, ArrayList captions)
        {
            captions.Clear();
            DataColumnCollection columns = table.Columns;
            int numCols = columns.Count;
            for (int c = 0; c < numCols; c++)
                captions.Add(columns[c].Caption);
        }

        /// <summary>
        /// Builds a dash string as long as each caption, e.g. "Channel" gives seven dashes.
        /// </summary>
        public static void GetColumnUnderlines(ArrayList captions, ref ArrayList underlines)
        {
            underlines.Clear();
            int numCols = captions.Count;
            for (int c = 0; c < numCols; c++)
            {
                string underline = "";
                int nUnderlines = ((string)captions[c]).Length;
                for (int u = 0; u < nUnderlines; u++)
                    underline += "-";
                underlines.Add(underline);
            }
        }

        /// <summary>
        /// Simple variant: captions joined by single spaces, with no padding or alignment to the
        /// data.
        /// </summary>
        public static void DumpColumnCaptions(DataTable table)
        {
            ArrayList captions = new ArrayList();
            GetColumnCaptions(table, captions);

            string str = "";
            int numCols = captions.Count;
            for (int c = 0; c < numCols; c++)
            {
                str += captions[c];
                if (c + 1 < numCols)
                    str += " ";

            }
            Spy.Dump(str);
        }


        /// <summary>
        /// Pads each caption with the same format used for that column's data, then prefixes
        /// indentSize spaces so headings start where the cells start, after the row index.
        /// </summary>
        public static void DumpColumnCaptions(DataTable table, ArrayList formats, int indentSize)
        {
            ArrayList captions = new ArrayList();
            GetColumnCaptions(table, captions);
            ArrayList underlines = new ArrayList();
            GetColumnUnderlines(captions, ref underlines);
            string cap = "";
            string line = "";
            int numCols = captions.Count;
            for (int c = 0; c < numCols; c++)
            {
                // formats needs at least one entry per column, otherwise the index throws.
                cap += COL_GAP + String.Format((string)formats[c], (string)captions[c]);
                line += COL_GAP + String.Format((string)formats[c], (string)underlines[c]);
            }
            string indentPrefix = "";
            for (int i = 0; i < indentSize; i++)
                indentPrefix += " ";
            Spy.Dump(indentPrefix + cap);
        }

        /// <summary>
        /// Counts the decimal digits of numRows and returns a bracketed right-aligned placeholder
        /// for argument argNum. For 250 rows, 250→25→2 gives 3 digits and "[{0,3}]", so index 0
        /// prints as "[  0]". Fewer than ten rows, including zero, give one digit.
        /// </summary>
        public static string CreateIndexFormat(int argNum, int numRows)
        {
            uint ndigits = 1;
            while (numRows / 10 > 0)
            {
                ndigits++;
                numRows /= 10;
            }
            string argString = "{" + argNum + "," + ndigits + "}";
            string format = "[" + argString + "]";
            return format;
        }

        /// <summary>
        /// A positive alignment right-justifies: "{0,5}" renders "ab" as "   ab". Longer text is
        /// printed in full, not truncated.
        /// </summary>
        public static string CreateDataFormat(int width)
        {
            string format = "{0," + width + "}";
            return format;
        }

        public static void CreateDataFormats(ArrayList widths, ref ArrayList formats)
        {
            formats.Clear();
            int nWidths = widths.Count;
            for (int i = 0; i < nWidths; i++)
                formats.Add(CreateDataFormat((int)widths[i]));
        }

        /// <summary>
        /// Prints one row as its index plus padded cells. Then, for each relation in
        /// childRelations, it prints the table name and that row's related child rows beneath it,
        /// indented one step further.
        /// </summary>
        public static void DumpRow(DataRow row, int rowNum, string indent, string indexFormat, ArrayList dataFormats, DataRelationCollection childRelations)
        {
            // Format one row of data (plus identifiers) and dump it
            string line = String.Format(indexFormat, rowNum);
            object[] cells = row.ItemArray;
            int numCols = cells.Length;
            for (int c = 0; c < numCols; c++)
                line += COL_GAP + String.Format((string)dataFormats[c], cells[c].ToString());
            Spy.Dump(indent + line);

            // Recurse into child tables that were related via table relations
            foreach (DataRelation relation in childRelations)
            {
                DataTable childTable = relation.ChildTable;
                Spy.Dump(indent + INDENT + childTable.TableName);
                // Widths are measured over the whole child table, not only this row's children, so
                // child blocks under different parent rows line up with each other. Child tables
                // get no caption line.
                ArrayList dataWidths = new ArrayList();
                GetColumnDataWidths(childTable, dataWidths);
                ArrayList formats = new ArrayList();
                CreateDataFormats(dataWidths, ref formats);
                DataRow[] childRows = row.GetChildRows(relation);
                int numChildRows = childRows.Length;
                if (numChildRows == 0)
                    Spy.Dump(indent + INDENT + "[no rows]");
                else
                {
                    // The index width comes from this row's child count, and the child table's own
                    // relations are passed on, so grandchildren are printed the same way.
                    for (int i = 0; i < numChildRows; i++)
                        DumpRow(childRows[i], i, indent + INDENT, CreateIndexFormat(0, numChildRows), formats, childTable.ChildRelations);
                }
            }
        }

        /// <summary>
        /// Shorthand that also prints the data set and table headings.
        /// </summary>
        public static void DumpDataSet(DataSet ds)
        {
            DumpDataSet(ds, true);
        }

        public static void DumpDataSet(DataSet ds, bool showHeadings)
        {
            if (showHeadings)
            {
                Spy.Dump("");
                Spy.Dump(ds.DataSetName + " DataSet:");
                Spy.Dump("");
            }
            bool showCaptions = true;
            foreach (DataTable table in ds.Tables)
            {
                if (showHeadings)
                    Spy.Dump(table.TableName + " Table:");

                // Make ArrayList "widths" with one element per column
                //   as large as the widest column caption or data item
                ArrayList widths = new ArrayList();
                if (showCaptions)
                    GetColumnWidths(table, widths);
                else
                    GetColumnDataWidths(table, widths);

                // Make ArrayList "formats" with one element per column,
                //  each a suitable format for the width of its column
                ArrayList formats = new ArrayList();
                CreateDataFormats(widths, ref formats);

                DataRowCollection rows = table.Rows;
                int numRows = rows.Count;

                // If showing captions, dump the column captions
                if (showCaptions)
                {
                    // Formats index 0 with the same placeholder the rows use, only to measure its
                    // printed length. With 250 rows "[  0]" is 5 characters, so captions are
                    // indented by 5.
                    string indexFormat = String.Format(CreateIndexFormat(0, numRows), (int)0);
                    int indent = indexFormat.Length;
                    DumpColumnCaptions(table, formats, indent);
                }

                // Format and dump each row (and thus nested child row tables) recursively
                for (int r = 0; r < numRows; r++)
                    DumpRow(rows[r], r, "", CreateIndexFormat(0, numRows), formats, table.ChildRelations);
                // A blank line separates one table's output from the next.
                Spy.Dump("");
            }
        }

        /// <summary>
        /// Returns true on success, or when the file is missing and ignoreNotFound is set (the data
        /// set is then left empty). Returns false after logging a format, constraint, missing-file
        /// or security error. Other exceptions reach the caller.
        /// </summary>
        public static bool ReadDataSetFromXmlFile(DataSet ds, string filename, bool ignoreNotFound)
        {
            // Clearing first drops any existing rows, even if the read then fails.
            ds.Clear();
            try
            {
                Spy.Trace("Reading data set " + ds.DataSetName + " from file " + filename);
                XmlReaderSettings settings = new XmlReaderSettings();
                // A document containing a DTD makes the reader throw an XmlException, which none
                // of the handlers below catch, so it reaches the caller.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                using (XmlReader reader = XmlReader.Create(filename, settings))
                    ds.ReadXml(reader);
                return true;
            }
            catch (FormatException fe)
            {
                Spy.Error("In file " + filename + ":");
                Spy.Error("FORMAT EXCEPTION: " + fe.Message);
            }
            catch (System.Data.ConstraintException ce)
            {
                Spy.Error("CONSTRAINT EXCEPTION: " + ce.Message);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                if (ignoreNotFound)
                {
                    Spy.Warn("FILE NOT FOUND: " + filename);
                    Spy.Trace("");
                    return true;
                }
                Spy.Error("FILE NOT FOUND: " + filename);
            }
            catch (System.Security.SecurityException se)
            {
                Spy.Error("SECURITY EXCEPTION: " + se.Message);
            }
            Spy.Trace("");
            return false;
        }

        /// <summary>
        /// Only a SecurityException is caught and reported as false; any other write error
        /// propagates.
        /// </summary>
        public static bool WriteDataSetToXmlFile(DataSet ds, string filename)
        {
            try
            {
                ds.WriteXml(filename);
                return true;
            }
            catch (System.Security.SecurityException e)
            {
                Spy.Error("SECURITY EXCEPTION: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Serializes the data set to XML text, parses it into a separate document and deep-copies
        /// its root into xmlDoc. The copy becomes xmlDoc's root if xmlDoc has none, otherwise it is
        /// appended as the last child of the existing root.
        /// </summary>
        public static bool AddDataSetToXmlDoc(DataSet ds, XmlDocument xmlDoc)
        {
            string failMessage = "FAILED to append data set " + ds.DataSetName +
                " to XmlDocument " + xmlDoc.Name + ":";

            try
            {
                // Save old setting in order to restore it later below
                bool old = ds.EnforceConstraints;

                // Disable constraints for possible time speedup
                ds.EnforceConstraints = false;

                // Get DataSet using default behavior (no SchemaMapping)
                XmlDataDocument xmlDataDoc = new XmlDataDocument();
                // GetXml wraps all tables in one element named after the data set, which is the
                // DocumentElement imported below.
                xmlDataDoc.LoadXml(ds.GetXml());

                // Get top level element that GetXml put around result
                XmlNode xmlNode = xmlDoc.ImportNode(xmlDataDoc.DocumentElement, true);

                // Append it to the original XmlDocument
                if (xmlDoc.DocumentElement == null)
                    xmlDoc.AppendChild(xmlNode);
                else
                    xmlDoc.DocumentElement.AppendChild(xmlNode);

                // Restore enforement, if it was set before, just to be safe
                ds.EnforceConstraints = old;

                return true;
            }
            catch (InvalidOperationException ioe)
            {
                Spy.Error(failMessage + ioe.Message);
            }
            catch (ArgumentException ae)
            {
                Spy.Error(failMessage + ae.Message);
            }
            // Reached only after an InvalidOperationException or ArgumentException has been logged
            // with failMessage.
            return false;
        }
    }
}

/*
 * Loads a comma-separated text file into a DataTable and writes the table back out the same way.
 * Every column is typed string and takes its name from the first line. ReadFile splits each line
 * with SplitLine and remembers the path, so WriteFile(bool) writes back to that path.
 * WriteFile(string, bool) writes to any path and makes it the new default. CSVDT can also be set
 * directly, as long as a path is given when writing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace CSVEditor.CSVEditorFunctions
{
    /// <summary>
    /// Holds one CSV file as a DataTable. The first line names the columns; ReadFile remembers
    /// the file so that WriteFile(bool) saves back to it.
    /// </summary>
    public class CSVEditor
    {
        public DataTable CSVDT { get; set; }

        private string _filePath;

        public void ReadFile(string path)
        {
            string[] lines = File.ReadAllLines(path);
            DataTable table = new DataTable();
            if (lines.Length > 0)
            {
                foreach (string header in SplitLine(lines[0]))
                {
                    table.Columns.Add(header, typeof(string));
                }
                for (int i = 1; i < lines.Length; i++)
                {
                    // Blank or whitespace-only lines are skipped, so they never become empty rows.
                    if (lines[i].Trim('\r').Trim().Length == 0) continue;
                    List<string> fields = SplitLine(lines[i]);
                    DataRow row = table.NewRow();
                    // Fields beyond the header's count are dropped and missing ones stay DBNull.
                    // With three columns, for example, "1,G0" fills two cells and leaves the third
                    // empty.
                    for (int c = 0; c < table.Columns.Count && c < fields.Count; c++)
                    {
                        row[c] = fields[c];
                    }
                    table.Rows.Add(row);
                }
            }
            CSVDT = table;
            _filePath = path;
        }

        public void WriteFile(bool addQuotationMarks)
        {
            // Needs a path from ReadFile or an earlier WriteFile(string, bool); until then
            // _filePath is null and File.WriteAllText throws.
            WriteFile(_filePath, addQuotationMarks);
        }

        public void WriteFile(string path, bool addQuotationMarks)
        {
            StringBuilder sb = new StringBuilder();
            Func<object, string> field = v => addQuotationMarks ? "\"" + Convert.ToString(v) + "\"" : Convert.ToString(v);
            sb.AppendLine(string.Join(",", CSVDT.Columns.Cast<DataColumn>().Select(c => field(c.ColumnName))));
            foreach (DataRow row in CSVDT.Rows)
            {
                // A row marked Deleted still sits in Rows, but its ItemArray cannot be read, so it
                // is skipped.
                if (row.RowState == DataRowState.Deleted) continue;
                sb.AppendLine(string.Join(",", row.ItemArray.Select(field)));
            }
            File.WriteAllText(path, sb.ToString());
            _filePath = path;
        }

        /// <summary>
        /// Splits on commas outside double quotes; quotes and a trailing CR are dropped and each
        /// field is trimmed.
        /// </summary>
        private static List<string> SplitLine(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder current = new StringBuilder();
            bool inQuotes = false;
            foreach (char ch in line.TrimEnd('\r'))
            {
                // Quote characters only switch the mode and are never copied: a,"b,c", d gives the
                // fields a, then b,c, then d.
                if (ch == '"') inQuotes = !inQuotes;
                else if (ch == ',' && !inQuotes) { fields.Add(current.ToString().Trim()); current.Clear(); }
                else current.Append(ch);
            }
            // The last field has no trailing comma, so it is added after the loop; an empty line
            // therefore yields one empty field.
            fields.Add(current.ToString().Trim());
            return fields;
        }
    }
}

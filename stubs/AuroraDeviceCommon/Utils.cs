// Stand-in for the host program's common utilities (namespace AuroraDeviceCommon.Utils): delimited-text tables and
// string helpers.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AuroraDeviceCommon.Utils
{
    public static class ExcelManagementUnit
    {
        /// <summary>Reads delimited text into a table of string columns; the first row names the columns when hasHeader.</summary>
        public static DataTable ImportDataFromCsv(string path, bool hasHeader, char separator)
        {
            var table = new DataTable(Path.GetFileNameWithoutExtension(path));
            var lines = File.ReadAllLines(path).Where(l => l.Length > 0).ToArray();
            if (lines.Length == 0) return table;
            var first = lines[0].Split(separator);
            for (int i = 0; i < first.Length; i++)
                table.Columns.Add(hasHeader ? first[i] : "Column" + (i + 1), typeof(string));
            foreach (var line in lines.Skip(hasHeader ? 1 : 0))
                table.Rows.Add(line.Split(separator).Take(first.Length).Cast<object>().ToArray());
            return table;
        }

        public static void ExportToCSV(string path, DataTable table, string separator, bool header)
        {
            var sb = new StringBuilder();
            if (header) sb.AppendLine(string.Join(separator, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                sb.AppendLine(string.Join(separator, row.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
            File.WriteAllText(path, sb.ToString());
        }
    }

    public static class Utils
    {
        public static string StrLeft(string text, int length) => text.Substring(0, Math.Max(0, Math.Min(length, text.Length)));

        public static short Hex2short(string hex) => unchecked((short)Convert.ToUInt16(hex.Trim(), 16));
    }
}

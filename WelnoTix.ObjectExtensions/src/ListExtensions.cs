/*
 * Exports a list of objects to an .xlsx file through EPPlus, one row per element and one column
 * per property not marked ExcludeFromListView, and can open it afterwards; ConversionResult
 * tallies per-file outcomes, and FilterList drops string rows that match every index:value pair of
 * a condition string.
 */
using WelnoTix.Attributes;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;

namespace WelnoTix.ObjectExtensions
{
    /// <summary>
    /// Counts are computed from the three dictionaries on each read; for example 2 converted, 1
    /// skipped and 0 failed entries give TotalFiles 3.
    /// </summary>
    public class ConversionResult
    {
        public int TotalFiles => Converted.Count + Skipped.Count + Failed.Count;
        public int ConvertedCount => Converted.Count;
        public int SkippedCount => Skipped.Count;
        public int FailedCount => Failed.Count;

        public Dictionary<string, string> Converted { get; set; } = new();
        public Dictionary<string, string> Skipped { get; set; } = new();
        public Dictionary<string, string> Failed { get; set; } = new();
    }

    public static class ListExtensions
    {
        /// <summary>
        /// Kopiert den Inhalt einer List<T> nach Excel
        /// </summary>
        public static void To_Excel<T>(this List<T> lines, bool show = false, string fileName = "", bool lineFinder = false,
            List<string>? captions = null)
        {
            // Excel cells are 1-based; line starts on the header row and is advanced before each
            // element, so data begins on row 2.
            int line = 1;
            int column = 1;

            if (lines == null || lines.Count == 0) return;

            string path = "";
            // With no name, the first free WorkbookN.xlsx in Documents is chosen: if Workbook1 and
            // Workbook2 exist, Workbook3 is written.
            if (fileName == "")
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                int nr = 1;
                while (File.Exists($"{path}\\Workbook{nr}.xlsx"))
                    nr++;

                fileName = $"{path}\\Workbook{nr}.xlsx";
            }
            else
            {
                // The Documents fallback here only decides which directory to create; fileName
                // itself is kept, and an existing file is deleted so the package starts from an
                // empty workbook.
                path = Path.GetDirectoryName(fileName) ?? "";
                if (path == "") path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                File.Delete(fileName);
            }

            ExcelPackage package = new ExcelPackage(new System.IO.FileInfo(fileName));
            package.Workbook.Worksheets.Add("Tabelle 1");

            ExcelWorksheet worksheet = package.Workbook.Worksheets[0];

            // Header columns come from the runtime type of the first element; a null first element
            // ends the method before anything is saved.
            T? t = lines[0];
            if (t == null) return;

            PropertyInfo[] properties = t.GetType().GetProperties();

            // A non-null captions list suppresses the generated header row, leaving row 1 empty.
            if (captions == null)
            {
                foreach (var item in properties)
                    if (!item.GetCustomAttributes(typeof(ExcludeFromListView), false).Any())
                    {
                        worksheet.Cells[line, column++].Value = item.GetCustomAttributes(typeof(ListViewHeader), true)
                            .FirstOrDefault() is ListViewHeader header
                            ? header.Captíon : item.Name;
                    }
            }

            foreach (T? item in lines)
            {
                // Advancing before the null check leaves an empty row for each null element, so
                // rows stay aligned with list positions.
                line++;
                if (item == null)
                    continue;

                // Properties are read again per element, so an element of a derived type writes
                // its own property set.
                properties = item.GetType().GetProperties();

                column = 1;
                foreach (var prop in properties)
                {
                    if (!prop.GetCustomAttributes(typeof(ExcludeFromListView), false).Any())
                    {
                        worksheet.Cells[line, column++].Value = (prop.GetValue(item) ?? new()).ValueToString(true);
                        // With lineFinder, even rows (2, 4, 6) are filled grey, which are the
                        // first, third and fifth data rows.
                        if (lineFinder && (line % 2) == 0)
                        {
                            ExcelRange range = worksheet.Cells[line, 1, line, column];
                            range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(Color.LightGray);
                        }
                    }
                }
            }

            package.Save();
            package.Dispose();

            if (show)
            {
                try
                {
                    Process? proc = new Process();
                    proc.StartInfo = new(fileName)
                    {
                        UseShellExecute = true
                    };
                    proc.Start();
                }
                catch (Exception)
                {

                    throw;
                }
            }
        }

        /// <summary>
        /// Keeps the rows that fail at least one condition: with "0:A,2:X", ["A","b","X"] is
        /// removed while ["A","b","Y"] and rows shorter than three cells are kept. When no pair
        /// parses, All is true for every row and the result is empty.
        /// </summary>
        public static List<List<string>> FilterList(this List<List<string>> list, string condition)
        {
            Dictionary<int, string> conditions = ParseCondition(condition);

            return list.Where(sublist =>
                !conditions.All(cond => sublist.Count > cond.Key && sublist[cond.Key] == cond.Value)
            ).ToList();
        }

        /// <summary>
        /// Parts are split on ',' then ':'; parts without exactly two pieces or an integer index
        /// are skipped, a repeated index keeps its last value, and values are not trimmed.
        /// </summary>
        private static Dictionary<int, string> ParseCondition(string condition)
        {
            Dictionary<int, string> conditions = new Dictionary<int, string>();
            string[] parts = condition.Split(',');

            foreach (var part in parts)
            {
                string[] keyValue = part.Split(':');
                if (keyValue.Length == 2 && int.TryParse(keyValue[0], out int index))
                {
                    conditions[index] = keyValue[1];
                }
            }

            return conditions;
        }

    }
}

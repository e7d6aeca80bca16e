// Stand-in for Stimulsoft.Report.StiReport (Stimulsoft report engine): keeps the registered data and
// the loaded template; Print writes what would be printed to a text file instead of a printer.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Stimulsoft.Report
{
    public class StiPrinterSettings
    {
        public string PrinterName { get; set; } = "";
        public int Copies { get; set; } = 1;
        public DialogResult PrintDialogResult { get; set; } = DialogResult.None;
    }

    public class StiReport : IDisposable
    {
        static int printCounter;

        byte[] template;
        List<KeyValuePair<string, object>> data = new List<KeyValuePair<string, object>>();

        public StiPrinterSettings PrinterSettings { get; } = new StiPrinterSettings();
        public StiReport CompiledReport { get; private set; }
        public string ReportGuid { get; } = Guid.NewGuid().ToString("N");
        /// <summary>
        /// This is only stored, because this stub compiles no report code, whereas Stimulsoft
        /// references these assemblies when it compiles a report.
        /// </summary>
        public string[] ReferencedAssemblies { get; set; } = new string[0];

        public void RegData(DataSet dataSet) => data.Add(new KeyValuePair<string, object>(null, dataSet));
        public void RegData(DataTable table) => data.Add(new KeyValuePair<string, object>(table?.TableName, table));
        public void RegData(string name, DataSet dataSet) => data.Add(new KeyValuePair<string, object>(name, dataSet));
        public void RegData(string name, DataTable table) => data.Add(new KeyValuePair<string, object>(name, table));

        /// <summary>
        /// The bytes are kept as given and never read, whereas Stimulsoft parses a loaded template
        /// into the report's pages and components.
        /// </summary>
        public void Load(byte[] bytes) => template = bytes;

        /// <summary>Template bytes; a report without a loaded template gives a small text template naming its data sources.</summary>
        public byte[] SaveToByteArray()
        {
            if (template != null) return template;
            var sb = new StringBuilder("StiReport template\r\n");
            foreach (var source in Sources()) sb.Append("DataSource: ").Append(source.Key).Append("\r\n");
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        /// <summary>
        /// No pages are rendered and showProgress is ignored: CompiledReport only gets the
        /// template, a copy of the data list, and the printer name and copies, whereas Stimulsoft
        /// compiles and renders the report.
        /// </summary>
        public void Render(bool showProgress)
        {
            CompiledReport = new StiReport { template = template, data = new List<KeyValuePair<string, object>>(data) };
            CompiledReport.PrinterSettings.PrinterName = PrinterSettings.PrinterName;
            CompiledReport.PrinterSettings.Copies = PrinterSettings.Copies;
        }

        public void Print() => Print(true);

        public void Print(bool showPrintDialog)
        {
            StiReport doc = CompiledReport ?? this;
            if (showPrintDialog)
            {
                var ps = new System.Drawing.Printing.PrinterSettings();
                // Mono throws when PrinterName names a printer it does not know, so only installed ones are preset.
                foreach (string installed in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    if (installed == PrinterName()) ps.PrinterName = installed;
                ps.Copies = (short)Math.Max(1, PrinterSettings.Copies);
                DialogResult result;
                using (var dialog = new PrintDialog { PrinterSettings = ps })
                    result = dialog.ShowDialog();
                PrinterSettings.PrintDialogResult = result;
                doc.PrinterSettings.PrintDialogResult = result;
                if (result != DialogResult.OK) return;
                if (!string.IsNullOrEmpty(ps.PrinterName)) doc.PrinterSettings.PrinterName = ps.PrinterName;
                PrinterSettings.Copies = ps.Copies;
            }
            string folder = ConfigurationManager.AppSettings["StiPrintFolder"];
            folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(folder) ? "" : folder);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, string.Format("print_{0:yyyyMMddHHmmssfff}_{1}.txt", DateTime.Now, Interlocked.Increment(ref printCounter)));
            File.WriteAllText(file, GetPrintText(), new UTF8Encoding(false));
        }

        /// <summary>The printer comes from the compiled report when it names one, else from this report.</summary>
        string PrinterName()
        {
            string name = CompiledReport?.PrinterSettings.PrinterName;
            return string.IsNullOrEmpty(name) ? PrinterSettings.PrinterName ?? "" : name;
        }

        /// <summary>What Print writes: template size and first line, printer, copies, and each data source with its rows.</summary>
        internal string GetPrintText()
        {
            StiReport doc = CompiledReport ?? this;
            var sb = new StringBuilder();
            string text = doc.template == null ? "" : Encoding.UTF8.GetString(doc.template);
            sb.AppendLine("Template: " + (doc.template?.Length ?? 0) + " bytes");
            sb.AppendLine("Template first line: " + text.Split('\n')[0].TrimEnd('\r'));
            sb.AppendLine("Printer: " + (PrinterName() == "" ? "(default)" : PrinterName()));
            sb.AppendLine("Copies: " + PrinterSettings.Copies);
            foreach (var source in doc.Sources()) AppendTable(sb, source.Key, source.Value);
            return sb.ToString();
        }

        static void AppendTable(StringBuilder sb, string name, DataTable table)
        {
            sb.AppendLine("DataSource: " + name + " (" + (table?.Rows.Count ?? 0) + " rows)");
            if (table == null) return;
            var cols = new List<string>();
            foreach (DataColumn c in table.Columns) cols.Add(c.ColumnName);
            sb.AppendLine("  " + string.Join(" | ", cols));
            foreach (DataRow r in table.Rows) sb.AppendLine("  " + string.Join(" | ", r.ItemArray));
        }

        /// <summary>Registered tables by name; a DataSet gives each of its tables (as "name.table" when registered under a name).</summary>
        IEnumerable<KeyValuePair<string, DataTable>> Sources()
        {
            foreach (var entry in data)
            {
                if (entry.Value is DataSet ds)
                    foreach (DataTable t in ds.Tables)
                        yield return new KeyValuePair<string, DataTable>(entry.Key == null ? t.TableName : entry.Key + "." + t.TableName, t);
                else
                    yield return new KeyValuePair<string, DataTable>(entry.Key, entry.Value as DataTable);
            }
        }

        public void Dispose() { }
    }
}

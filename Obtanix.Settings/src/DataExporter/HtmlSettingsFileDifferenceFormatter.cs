using System.IO;
using System.Net;

namespace Obtanix.DataExporter
{
    /// <summary>
    /// Writes the differences between two settings files as an HTML table: a column per file, a
    /// row per setting. Render the header first and call Close last.
    /// </summary>
    public class HtmlSettingsFileDifferenceFormatter
    {
        private readonly TextWriter _writer;

        public HtmlSettingsFileDifferenceFormatter(TextWriter writer)
        {
            _writer = writer;
        }

        public void RenderHeader(string fileName1, string fileName2)
        {
            _writer.WriteLine("<html><body><table>");
            RenderRow("th", "Setting", fileName1, fileName2);
        }

        public void RenderDifference(string name, string value1, string value2)
        {
            RenderRow("td", name, value1, value2);
        }

        public void Close()
        {
            _writer.WriteLine("</table></body></html>");
            _writer.Close();
        }

        private void RenderRow(string cell, params string[] texts)
        {
            _writer.Write("<tr>");
            foreach (var text in texts)
            {
                _writer.Write("<{0}>{1}</{0}>", cell, WebUtility.HtmlEncode(text));
            }
            _writer.WriteLine("</tr>");
        }
    }
}

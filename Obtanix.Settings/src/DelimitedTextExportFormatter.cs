/*
 * Writes a parameter export as rows of delimited fields through a DelimitedTextWriter, with one
 * WriteFields call per row. Composite parameters are split into rows: a lookup table gives one row
 * per array, each laid out like an array row. A logic manager stays on a single row of seven
 * fields.
 */
using System.Linq;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Exports parameters as delimited text, a row for each value or array: the name, the values,
    /// then the units. Render the header first and call Close last.
    /// </summary>
    public class DelimitedTextExportFormatter : IExportFormatter
    {
        private readonly DelimitedTextWriter _writer;

        public DelimitedTextExportFormatter(DelimitedTextWriter writer)
        {
            _writer = writer;
        }

        public void RenderHeader(string mainHeading, string[,] headerTable, string additionalText)
        {
            // The header is the main heading alone on a row, then one row per row of headerTable
            // with one field per column. additionalText follows on its own row, only when it is
            // not null.
            _writer.WriteFields(new object[] { mainHeading });
            for (var row = 0; row < headerTable.GetLength(0); row++)
            {
                _writer.WriteFields(Enumerable.Range(0, headerTable.GetLength(1)).Select(column => (object)headerTable[row, column]).ToArray());
            }
            if (additionalText != null)
            {
                _writer.WriteFields(new object[] { additionalText });
            }
        }

        public void RenderBasicParameter(ParameterName name, string value, string units)
        {
            _writer.WriteFields(new object[] { name, value, units });
        }

        public void RenderBasicParameter(ParameterName name, string value)
        {
            // Without units the row has just the name and the value.
            _writer.WriteFields(new object[] { name, value });
        }

        public void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits, ParameterName outputName, string[] outputValues, string outputUnits)
        {
            RenderArrayParameter(indexName, indexValues, indexUnits);
            RenderArrayParameter(outputName, outputValues, outputUnits);
        }

        public void RenderLookupTable3DParameter(ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits,
            ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits,
            ParameterName outputName, string[] outputValues, string outputUnits)
        {
            // Rows go in the order vertical index, horizontal index, output.
            RenderArrayParameter(vertIndexName, vertIndexValues, vertIndexUnits);
            RenderArrayParameter(horzIndexName, horzIndexValues, horzIndexUnits);
            RenderArrayParameter(outputName, outputValues, outputUnits);
        }

        public void RenderLogicManagerParameter(ParameterName name, string logicValue, string delayOnText, string delayOnValue, string delayOffText, string delayOffValue, string delayUnits)
        {
            // The delay texts and values alternate, and one units field covers both delays.
            _writer.WriteFields(new object[] { name, logicValue, delayOnText, delayOnValue, delayOffText, delayOffValue, delayUnits });
        }

        public void RenderArrayParameter(ParameterName name, string[] values, string units)
        {
            // The values go between the name and the units, so the field count varies with the
            // array. Name A, values [1, 2] and units V give the row A, 1, 2, V. An empty array
            // gives just the name and the units.
            _writer.WriteFields(new object[] { name }.Concat(values).Concat(new object[] { units }).ToArray());
        }

        public void Close()
        {
            // Closing the formatter also closes the writer it was given.
            _writer.Close();
        }
    }
}

/*
 * Receives a parameter export one call at a time and writes it out. Each parameter type has its
 * own render method, and every value arrives already converted to a string. The parameter itself
 * applies the number format and culture before calling, as IParameter.Export shows. Close ends the
 * output.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Formatters
{
    public interface IExportFormatter
    {
        /// <summary>
        /// headerTable is a two-dimensional grid of strings shown under the main heading.
        /// </summary>
        void RenderHeader(string mainHeading, string[,] headerTable, string additionalText);
        void RenderBasicParameter(ParameterName name, string value, string units);
        void RenderBasicParameter(ParameterName name, string value);
        void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits, ParameterName outputName, string[] outputValues, string outputUnits);
        /// <summary>
        /// The 3D table carries a vertical and a horizontal index, each with its own values and
        /// units, and one flat array of output values.
        /// </summary>
        void RenderLookupTable3DParameter(ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits,
            ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits,
            ParameterName outputName, string[] outputValues, string outputUnits);
        void RenderLogicManagerParameter(ParameterName name, string logicValue, string delayOnText, string delayOnValue, string delayOffText, string delayOffValue, string delayUnits);
        void RenderArrayParameter(ParameterName name, string[] values, string units);
        void Close();
    }
}

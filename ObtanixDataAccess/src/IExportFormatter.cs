/*
 * Receives an export as a series of render calls, one method per parameter kind, plus a header, a
 * footer and Close. IParameter.Export hands each parameter this formatter along with a number
 * format and culture. As a result every value arrives here already formatted as a string, and
 * units are passed separately where a kind has them.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    public interface IExportFormatter
    {
        /// <summary>
        /// headerTable is a two-dimensional string array, so the header is supplied as rows and
        /// columns of cells.
        /// </summary>
        void RenderHeader(string mainHeading, string[,] headerTable, string additionalText);
        void RenderBasicParameter(Obtanix.Sid.Descriptors.ParameterName name, string value, string units);
        void RenderBasicParameter(Obtanix.Sid.Descriptors.ParameterName name, string value);
        void RenderLookupTable2DParameter(Obtanix.Sid.Descriptors.ParameterName indexName, string[] indexValues, string indexUnits,
                                          Obtanix.Sid.Descriptors.ParameterName outputName, string[] outputValues, string outputUnits);
        /// <summary>
        /// A 3D table passes its outputs as one flat string array next to separate vertical and
        /// horizontal index arrays, each with its own units.
        /// </summary>
        void RenderLookupTable3DParameter(Obtanix.Sid.Descriptors.ParameterName vertIndexName, string[] vertIndexValues, string vertIndexUnits,
                                          Obtanix.Sid.Descriptors.ParameterName horzIndexName, string[] horzIndexValues, string horzIndexUnits,
                                          Obtanix.Sid.Descriptors.ParameterName outputName, string[] outputValues, string outputUnits);
        void RenderLogicManagerParameter(Obtanix.Sid.Descriptors.ParameterName name, string logicValue,
                                         string delayOnText, string delayOnValue, string delayOffText, string delayOffValue, 
                                         string delayUnits);
        void RenderEventStatusParameter(Obtanix.Sid.Descriptors.ParameterName name, string[] attributes,
                                        IList<String[]> events);
        void RenderArrayParameter(Obtanix.Sid.Descriptors.ParameterName name, string[] values, string units);
        void RenderFooter(string footer);
        void Close();
    }
}

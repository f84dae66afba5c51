/*
 * Adds value search to a parameter document. SearchValue matches a regular expression against one
 * named parameter and returns the matches as strings.
 */
using Obtanix.Sid.Descriptors;
using System;
using System.Text.RegularExpressions;

namespace Obtanix.DataAccess
{
    public interface ISearchableParameterDocument : IParameterDocument, IDisposable
    {
        string[] SearchValue(Regex regex, ParameterName parameterName);
    }
}

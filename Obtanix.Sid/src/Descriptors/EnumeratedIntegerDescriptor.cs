/*
 * Lets element names stand for their numbers in both directions. Reading tries the names first and
 * then the inherited integer syntax. Writing shows a name wherever one matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>Whole numbers, some of which have names; a name is read as its number and shown in its place.</summary>
    [Serializable]
    public class EnumeratedIntegerDescriptor : IntegerDescriptor
    {
        public List<EnumerationDescriptor.EnumerationElement> Elements { get; set; } = new List<EnumerationDescriptor.EnumerationElement>();

        protected override bool TryRead(string text, IFormatProvider formatProvider, out double number)
        {
            var element = Elements.FirstOrDefault(e => e.Text == text);
            number = element?.Value ?? 0;
            // When no name matches, the base call reassigns the number, so the zero set above does
            // not remain.
            return element != null || base.TryRead(text, formatProvider, out number);
        }

        protected override string Write(double number, string format, IFormatProvider formatProvider)
        {
            // The number is rounded before the lookup, so 2.6 shows the element with value 3.
            var element = Elements.FirstOrDefault(e => e.Value == Math.Round(number));
            return element?.Text ?? base.Write(number, format, formatProvider);
        }
    }
}

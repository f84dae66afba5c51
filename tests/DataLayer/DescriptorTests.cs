/*
 * Exercises the data-type descriptors one type at a time: each test builds a descriptor, then
 * checks which texts it accepts whole or as partial input, how its arithmetic, comparison and
 * formatting results come back as text, and which primitive it converts to. Values are TextValue
 * instances that may carry their own culture, while the culture argument of an operation decides
 * how its result is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Tests
{
    public class DescriptorTests
    {
        /// <summary>
        /// German writes a comma as decimal separator and puts the day first in dates, so texts
        /// built with it differ from the invariant ones the tests compare against.
        /// </summary>
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        [Fact]
        public void NumericTypesParseAndWriteResultsAsTheyHoldThem()
        {
            var integer = new IntegerDescriptor();
            Assert.True(integer.CanParse(new TextValue("-12")));
            Assert.False(integer.CanParse(new TextValue("1.5")));
            Assert.True(integer.IsPartialInputValid(new TextValue("-")));
            Assert.False(integer.IsPartialInputValid(new TextValue("1x")));
            // 3 times 0.5 is 1.5, which the integer type gives back as 2 rather than as a
            // fraction.
            Assert.Equal("2", integer.Multiply(new TextValue("3"), null, Invariant, new TextValue("0.5")));
            Assert.Equal("007", integer.Format(new TextValue("7"), "D3", Invariant));
            // With a step argument of 10, 200 rises to 220 while 0 falls only to -1, so the step
            // depends on the value and is not a fixed 10.
            Assert.Equal("220", integer.Increment(new TextValue("200"), null, Invariant, 10));
            Assert.Equal("-1", integer.Decrement(new TextValue("0"), null, Invariant, 10));
            // Comparison is numeric: compared as text, 9 would sort after 10.
            Assert.True(integer.Compare(new TextValue("9"), new TextValue("10")) < 0);
            Assert.Throws<DivideByZeroException>(() => integer.Divide(new TextValue("1"), null, Invariant, new TextValue("0")));

            var single = new FloatDescriptor { Precision = FloatDescriptor.PrecisionEnum.Single };
            // 1e39 lies beyond the largest single-precision value but within double range, so only
            // the double descriptor accepts it.
            Assert.False(single.CanParse(new TextValue("1e39")));
            Assert.True(new FloatDescriptor { Precision = FloatDescriptor.PrecisionEnum.Double }.CanParse(new TextValue("1e39")));
            Assert.True(single.IsPartialInputValid(new TextValue("2,", German)));
            // The first operand is read with its German comma and the second with the invariant
            // point; the sum 0.1 is written in the culture argument, hence with a comma.
            Assert.Equal("0,1", single.Add(new TextValue("0,05", German), null, German, new TextValue("0.05")));
            Assert.Equal(0.1f, single.ConvertToPrimitive(new TextValue("0.1")));

            var fixedReal = new FixedRealDescriptor();
            // The accepted range is asymmetric: -32768 parses while 32768 does not.
            Assert.False(fixedReal.CanParse(new TextValue("32768")));
            Assert.True(fixedReal.CanParse(new TextValue("-32768")));
            // 0.1 is not held exactly; formatting and conversion both return the nearest value the
            // type stores.
            Assert.Equal("0.100006103515625", fixedReal.Format(new TextValue("0.1"), null, Invariant));
            Assert.Equal(0.100006103515625m, fixedReal.ConvertToPrimitive(new TextValue("0.1")));
        }

        [Fact]
        public void BooleanStringAndTimeTypesParseInTheValuesCulture()
        {
            var boolean = new BooleanDescriptor();
            // The words true and false are accepted in any letter case, as are digits; other words
            // such as yes are refused, while a prefix such as tr is valid partial input.
            Assert.True(boolean.CanParse(new TextValue("FALSE")));
            Assert.True(boolean.CanParse(new TextValue("1")));
            Assert.False(boolean.CanParse(new TextValue("yes")));
            Assert.True(boolean.IsPartialInputValid(new TextValue("tr")));
            Assert.Equal(true, boolean.ConvertToPrimitive(new TextValue("1")));
            // False orders before true, whether it is written as a digit or as a word.
            Assert.True(boolean.Compare(new TextValue("0"), new TextValue("True")) < 0);

            var text = new StringDescriptor { MaximumLength = 3 };
            Assert.True(text.IsValid("abc"));
            // A text longer than MaximumLength fails to parse.
            Assert.False(text.CanParse(new TextValue("abcd")));

            var date = new WgTimeDescriptor { Type = WgTimeDescriptor.WgTimeType.Date };
            // The date text is read in the culture it carries, so the day-first German text parses
            // while the invariant text fails on a month of 13, and formatting in the invariant
            // culture rewrites it month first.
            Assert.True(date.CanParse(new TextValue("13.12.2026", German)));
            Assert.False(date.CanParse(new TextValue("13/31/2026")));
            Assert.Equal("12/13/2026", date.Format(new TextValue("13.12.2026", German), null, Invariant));

            var timer = new TimerDescriptor();
            // 1:30:00 converts to 5400 seconds, that is 1 × 3600 + 30 × 60.
            Assert.Equal(5400.0, timer.ConvertToPrimitive(new TextValue("1:30:00")));
            Assert.True(timer.Compare(new TextValue("0:59"), new TextValue("1:00")) < 0);
        }

        [Fact]
        public void EnumerationsReadElementTextsAndOrderByNumber()
        {
            // Elements are listed out of numeric order, so the checks below show that order comes
            // from their numbers.
            var enumeration = new EnumerationDescriptor
            {
                Elements = new List<EnumerationDescriptor.EnumerationElement> { new(2, "High"), new(0, "Low"), new(1, "Mid") }
            };
            // The translations are looked up from the descriptor's elements and set before any
            // text is parsed.
            enumeration.Translations = LocalizedEnumeration.Get(enumeration);
            Assert.True(enumeration.CanParse(new TextValue("Mid")));
            // Element texts match with letter case, yet a leading part of one counts as valid
            // partial input.
            Assert.False(enumeration.CanParse(new TextValue("mid")));
            Assert.True(enumeration.IsPartialInputValid(new TextValue("Hi")));
            // Low is 0 and High is 2, so Low sorts first even though High comes first
            // alphabetically.
            Assert.True(enumeration.Compare(new TextValue("Low"), new TextValue("High")) < 0);
            Assert.Equal("High", enumeration.FormatValue(2, Invariant));
            Assert.Equal("Mid", enumeration.Format(new TextValue("Mid"), null, German));

            var enumeratedInteger = new EnumeratedIntegerDescriptor
            {
                Elements = new List<EnumerationDescriptor.EnumerationElement> { new(0, "Off") }
            };
            // 5 minus 5 is 0, which has an element and is written as its text Off; Off plus 1 is
            // 1, which has no element and stays a number.
            Assert.Equal("Off", enumeratedInteger.Subtract(new TextValue("5"), null, Invariant, new TextValue("5")));
            Assert.Equal("1", enumeratedInteger.Add(new TextValue("Off"), null, Invariant, new TextValue("1")));
        }

        [Fact]
        public void ExpressionComputesFromTheBaseAndBack()
        {
            // The numbers fit value = base × 0.5 + 1: 10 gives 6, and 6.4 maps back to (6.4 − 1) /
            // 0.5 = 10.8.
            var expression = new ExpressionDescriptor(0.5, 1);
            Assert.Equal(6.0, expression.Evaluate(new TextValue("10")));
            // The inverse takes its form from the descriptor passed in: the integer type turns
            // 10.8 into 11, while the float type keeps 10,8, written in German.
            Assert.Equal(new TextValue("11"), expression.InverseEvaluate(new TextValue("6,4", German), German, new IntegerDescriptor()));
            Assert.Equal("10,8", expression.InverseEvaluate(new TextValue("6.4"), German, new FloatDescriptor()).AsString());
            // With a first argument of 0 the formula above could not be inverted, and construction
            // is refused.
            Assert.Throws<ArgumentException>(() => new ExpressionDescriptor(0, 1));
        }
    }
}

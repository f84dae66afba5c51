/*
 * Checks the basic value types under the data layer: TextValue parsing, equality and arrays,
 * ParameterName joining and escaping, a timer that delivers ticks through a
 * SynchronizationContext, and DelimitedTextWriter quoting. RecordingContext lets the timer test
 * hold posted ticks and run them on the test thread when it chooses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Tests
{
    public class FoundationTests
    {
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

        [Fact]
        public void TextValueReadsNumbersInItsOwnCulture()
        {
            // The value remembers German, so 1,5 reads as one and a half; equality and hash code
            // compare the number, which makes it equal to invariant 1.50 but not to 15.
            var german = new TextValue("1,5", German);
            Assert.True(german.IsNumeric);
            Assert.Equal(1.5f, german.AsFloat());
            Assert.Equal(new TextValue("1.50"), german);
            Assert.Equal(new TextValue("1.5").GetHashCode(), german.GetHashCode());
            Assert.NotEqual(new TextValue("15"), german);

            Assert.False(new TextValue("on").IsNumeric);
            // Non-numeric texts compare with letter case.
            Assert.NotEqual(new TextValue("On"), new TextValue("on"));
            // Any nonzero number reads as true.
            Assert.True(new TextValue("2").AsBoolean());
            Assert.False(new TextValue("False").AsBoolean());
            // AsInt refuses a fraction with FormatException, and AsByte refuses 256, one past its
            // range, with OverflowException.
            Assert.Throws<FormatException>(() => new TextValue("1.5").AsInt());
            Assert.Throws<OverflowException>(() => new TextValue("256").AsByte());
        }

        [Fact]
        public void TextValueArraysHoldTheirElements()
        {
            // An array built from doubles; its elements can be indexed by uint or by int.
            var array = new TextValue(new[] { 0.1, 2 });
            Assert.Equal(2, array.ElementCount);
            Assert.Equal("0.1", array[0u].AsString());
            Assert.Equal(2, array[1].AsInt());
            // AsString joins the elements with a comma and a space.
            Assert.Equal("0.1, 2", array.AsString());
            // Arrays are compared element by element, regardless of each element's culture, and a
            // different element count makes them unequal.
            Assert.Equal(new TextValue(new[] { new TextValue("0,1", German), new TextValue("2") }), array);
            Assert.NotEqual(new TextValue(new[] { new TextValue("0.1") }), array);
            // GetMatches returns the text of each element the pattern matches; 2 has no point and
            // is left out.
            Assert.Equal(new[] { "0.1" }, array.GetMatches(new Regex(@"\d\.\d")));
            Assert.Same(array[0], array.Elements[0]);
            // A single value exposes itself as a one-element list.
            Assert.Single(new TextValue("x").Elements);
        }

        [Fact]
        public void ParameterNameEscapesItsDelimiterWhenJoinedToOthers()
        {
            // The child name is joined to its parent with a dot, while the backslash in the parent
            // stays as written.
            var field = new ParameterName(new ParameterName("Valve\\A"), "Open.Time");
            Assert.Equal("Valve\\A.Open.Time", field.DisplayName);

            // The escaped form lets the delimiter-joined string be split back into exactly the
            // original parts, and the second part rebuilds an equal name.
            var joined = ParameterName.ConcatinateWithDelimiter("Device", field.EscapedName);
            var parts = ParameterName.UnconcatinateWithDelimiter(joined);
            Assert.Equal(new[] { "Device", "Valve\\A.Open.Time" }, parts);
            Assert.Equal(field, new ParameterName(parts[1]));

            // A clone hashes and compares equal to the original, but names differing only in case
            // do not.
            var table = new Hashtable { [field] = 1 };
            Assert.True(table.ContainsKey(field.Clone()));
            Assert.NotEqual(new ParameterName("valve\\a.open.time"), field);
        }

        [Fact]
        public void TimerTicksOnceOnItsContextForEachStart()
        {
            var context = new RecordingContext();
            var ticks = 0;
            // AutoReset false makes the timer fire once and then turn itself off; the tick is
            // posted to the recording context rather than run on the timer's thread.
            using var timer = new Obtanix.Utility.Timer(() => ticks++, null, context) { Interval = 10, AutoReset = false };
            timer.Start();
            Assert.True(context.Posted.Wait(2000));
            Assert.False(timer.Enabled);
            // Ticks stays 0 until the test runs the posted work itself.
            context.RunPosted();
            Assert.Equal(1, ticks);

            context.Posted.Reset();
            // Stopped well before its 200 interval, the timer posts nothing within 400.
            timer.Interval = 200;
            timer.Start();
            timer.Stop();
            Assert.False(context.Posted.Wait(400));
        }

        [Fact]
        public void DelimitedTextWriterQuotesFieldsHoldingTheSeparatorOrAQuote()
        {
            var stream = new MemoryStream();
            using (var writer = new DelimitedTextWriter(stream, ';'))
            {
                // The quote is doubled and its field quoted, the field holding the separator is
                // quoted, null becomes an empty field, and the comma is left bare because the
                // separator is a semicolon.
                writer.WriteFields(new object[] { "a\"b", "c;d", null, 1.5, "e,f" });
            }
            // A leading byte order mark, if the writer emits one, is stripped before comparing.
            Assert.Equal("\"a\"\"b\";\"c;d\";;1.5;e,f" + Environment.NewLine, Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));
        }

        /// <summary>
        /// Queues posted callbacks instead of running them, so a test decides when they run and on
        /// which thread.
        /// </summary>
        internal class RecordingContext : SynchronizationContext
        {
            private readonly Queue<Action> _posts = new Queue<Action>();
            public readonly ManualResetEventSlim Posted = new ManualResetEventSlim();

            public override void Post(SendOrPostCallback callback, object state)
            {
                lock (_posts)
                {
                    _posts.Enqueue(() => callback(state));
                }
                // Set after the lock is released, so a waiter sees the callback already queued.
                Posted.Set();
            }

            public void RunPosted()
            {
                lock (_posts)
                {
                    // Runs the callbacks on the calling thread while holding the lock; a callback
                    // that posts again is queued and run in the same loop, since the lock is
                    // reentrant for that thread.
                    while (_posts.Count > 0)
                    {
                        _posts.Dequeue()();
                    }
                }
            }
        }
    }
}

/*
 * Builds a simulated pump from a SID document that holds basic, computed, bit-field, structure,
 * function, lookup-table and array parameters, connects a SimulatedSession to it and wraps both in
 * a ParameterDocument. Each test gets parameters from the document and reads them with
 * UpdateValue. It then writes through the parameter and checks both the parameter's value and what
 * the simulated device stores. xUnit makes a new instance for each test, so every test starts from
 * the initial values given here. Some tests install a RecordingContext to check that answers are
 * posted to the caller's synchronization context rather than run inline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Simulation;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Tests
{
    /// <summary>Parameters as a ParameterDocument builds them over a device session.</summary>
    public class ParameterTests
    {
        /// <summary>
        /// The session's Device is read directly in tests to see what a write actually stored,
        /// apart from what a parameter shows.
        /// </summary>
        private readonly SimulatedSession _session;
        private readonly ParameterDocument _document;

        /// <summary>
        /// Descriptors are added to the SID before the device and document are built from it, so
        /// every parameter exists by the time the session connects.
        /// </summary>
        public ParameterTests()
        {
            var sid = new SidDocument("PUMP-2.1", "Pump control");
            // Speed accepts whole numbers from 0 to 100 with both ends allowed, as the tests show:
            // 100 can be written but 101 is refused.
            sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Speed"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("10"),
                Minimum = new RangeLimitDescriptor(true, new TextValue("0")), Maximum = new RangeLimitDescriptor(true, new TextValue("100"))
            });
            // Label allows at most four characters: "abcd" passes and "abcde" fails.
            sid.Add(new ParameterDescriptor { Name = new ParameterName("Label"), DataTypeDescriptor = new StringDescriptor { MaximumLength = 4 }, InitialValue = new TextValue("ab") });
            // Flow has no value of its own and follows Speed as Speed × 0.5 + 1: a Speed of 10
            // shows as 6, and writing 26 stores (26 − 1) / 0.5 = 50 into Speed.
            sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Flow"), DataTypeDescriptor = new FloatDescriptor(), ComputedBaseParameterName = new ParameterName("Speed"),
                ExpressionDescriptor = new ExpressionDescriptor(0.5, 1)
            });
            // Status starts at 2 and is the base that Running reads its bit from.
            sid.Add(new ParameterDescriptor { Name = new ParameterName("Status"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("2") });
            // Running reads False while Status is 2, and writing True turns Status into 3.
            sid.Add(new ParameterDescriptor { Name = new ParameterName("Running"), DataTypeDescriptor = new BitFieldBooleanDescriptor(), BitFieldBaseParameterName = new ParameterName("Status") });
            // Permit stays False, so the Purge function that depends on it reports its disabled
            // message instead of running.
            sid.Add(new ParameterDescriptor { Name = new ParameterName("Permit"), DataTypeDescriptor = new BooleanDescriptor(), InitialValue = new TextValue("False") });
            sid.Add(new FunctionDescriptor
            {
                Name = new ParameterName("Purge"), InvokeParameterDescriptor = new ParameterDescriptor { Name = new ParameterName("Purge.Invoke"), DataTypeDescriptor = new IntegerDescriptor() },
                PermissiveDescriptor = new PermissiveDescriptor { PermissiveParameter = new ParameterName("Permit"), DisabledMessage = "Purging is not permitted" }
            });
            // Restart asks for confirmation with its own message, so that message is shown rather
            // than the generic text given to FunctionCommand.
            sid.Add(new FunctionDescriptor
            {
                Name = new ParameterName("Restart"), InvokeParameterDescriptor = new ParameterDescriptor { Name = new ParameterName("Restart.Invoke"), DataTypeDescriptor = new IntegerDescriptor() },
                RequiresConfirmation = true, ConfirmationMessage = "Restart the pump?"
            });
            var valve = new StructureDescriptor
            {
                Fields = { new StructureFieldDescriptor { Name = "Position", DataType = new IntegerDescriptor() }, new StructureFieldDescriptor { Name = "Open", DataType = new BooleanDescriptor() } }
            };
            // The structure's initial value lists the fields in declaration order: Position 40,
            // Open True.
            sid.Add(new StructureParameterDescriptor { Name = new ParameterName("Valve"), DataType = valve, InitialValue = new TextValue(new[] { new TextValue("40"), new TextValue("True") }) });
            // The field parameter addresses element 0 of Valve and adds its own range, so 140 is
            // refused even though the structure type itself has no limit.
            sid.Add(new StructureFieldParameterDescriptor
            {
                Name = new ParameterName(new ParameterName("Valve"), "Position"), BaseParameterName = new ParameterName("Valve"), Index = 0, DataTypeDescriptor = new IntegerDescriptor(),
                Minimum = new RangeLimitDescriptor(true, new TextValue("0")), Maximum = new RangeLimitDescriptor(true, new TextValue("100"))
            });
            // Makes a float array whose length equals the number of initial values and bounds
            // every element to 0..100. The monotonic flag decides whether element order is
            // enforced.
            ParameterDescriptor Array(string name, bool monotonic, params double[] values) => new ParameterDescriptor
            {
                Name = new ParameterName(name), DataTypeDescriptor = new ArrayDescriptor(values.Length) { DataTypeDescriptor = new FloatDescriptor(), IsMonotonicRestricted = monotonic },
                InitialValue = new TextValue(values), Minimum = new RangeLimitDescriptor(true, new TextValue("0")), Maximum = new RangeLimitDescriptor(true, new TextValue("100"))
            };
            // The index array must stay ordered, so 0, 50, 100 leaves element 1 free only strictly
            // between 0 and 100. The output array has no order rule.
            sid.Add(new LookupTableDescriptor { Name = new ParameterName("Curve"), IndexArrayDescriptors = new[] { Array("Curve.X", true, 0, 50, 100) }, OutputArrayDescriptor = Array("Curve.Y", false, 5, 1, 3) });
            // The device holds ten times the values shown.
            var locked = Array("Locked", true, 0, 50);
            // Read-only is set after the helper builds the descriptor, so any write to Locked is
            // refused and the device keeps 0 and 50.
            locked.IsReadOnly = true;
            sid.Add(locked);
            // These initial values are the device's form: 15 and 20 show as 1.5 and 2, and a shown
            // 0.7 is stored as 7.
            var scaled = Array("Scaled", false, 15, 20);
            ((ArrayDescriptor)scaled.DataTypeDescriptor).Expression = new ExpressionDescriptor(10, 0);
            sid.Add(scaled);
            // The session is connected before the document is built over it.
            _session = new SimulatedSession(new SimulatedDevice("pump-1", sid));
            _session.Connect();
            // The document maps the display name "Pump 1" to the same SID the simulated device was
            // built from.
            _document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump 1"), sid), _session, new SimulatedParameterBuilder(), null, new ChangeStatus());
        }

        /// <summary>
        /// Returns the parameter only once it holds a value, so callers can cast it with
        /// Assert.IsType and read TextValue at once.
        /// </summary>
        private IBasicParameter Read(string name)
        {
            var parameter = _document.Parameter(new ParameterName(name));
            // Like a view showing it: some parameters read only while someone listens.
            parameter.ValueUpdated += _ => { };
            parameter.UpdateValue();
            Assert.True(parameter.IsValued);
            return parameter;
        }

        /// <summary>How often a handler hears of one read, when a handler without an immediate callback came first.</summary>
        private int UpdatesBehindASilentHandler(string name)
        {
            // A fresh handle from the document, with no listeners yet, so the count reflects only
            // the two handlers added here.
            var parameter = _document.Parameter(new ParameterName(name));
            var updates = 0;
            // Registered first and not called at once, so any later call comes only from the read.
            parameter.SubscribeValueUpdatedNoImmediateCallback(_ => { });
            // Tests using this expect 1: the later handler hears the read exactly once, neither
            // skipped behind the silent handler nor doubled.
            parameter.ValueUpdated += _ => updates++;
            parameter.UpdateValue();
            return updates;
        }

        [Fact]
        public void BasicParameterWritesOnlyValuesItsConstraintAllows()
        {
            var speed = Assert.IsType<BasicParameter>(Read("Speed"));
            Assert.Equal(new TextValue("10"), speed.TextValue);
            var updates = 0;
            // Subscribing with += to a parameter that already has a value calls the handler at
            // once, which is why the count is 1 before any write.
            speed.ValueUpdated += _ => updates++;
            Assert.Equal(1, updates);

            bool? written = null;
            // The simulated session answers before WriteValue returns, so the success flag is
            // already set on the next line.
            speed.WriteValue(new TextValue("50"), succeeded => written = succeeded);
            Assert.True(written);
            Assert.Equal(new TextValue("50"), speed.TextValue);
            // A successful write raises exactly one more update.
            Assert.Equal(2, updates);

            // 101 lies above the maximum and 5.5 is not an integer, so both fail the constraint.
            Assert.False(speed.IsValidValue(new TextValue("101")));
            Assert.False(speed.IsValidValue(new TextValue("5.5")));
            // An invalid value is refused with an exception before anything is sent, not reported
            // through the callback.
            Assert.Throws<ArgumentException>(() => speed.WriteValue(new TextValue("101"), null));
            speed.WriteValue(new TextValue("100"), null);
            // At 100, a step of 10 up stays at the maximum of 100, while a step down gives 90.
            Assert.Equal("100", speed.GetIncrementedValue(null, CultureInfo.InvariantCulture, 10));
            Assert.Equal("90", speed.GetDecrementedValue(null, CultureInfo.InvariantCulture, 10));


            var label = Read("Label");
            Assert.True(label.IsValidValue(new TextValue("abcd")));
            Assert.False(label.IsValidValue(new TextValue("abcde")));
        }

        [Fact]
        public void BufferedEditsReachTheDeviceOnlyThroughTheParameterWriter()
        {
            var map = new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump 1"), _document.SidDocument);
            // The buffered document shares the online session but builds its parameters through
            // the buffered builder over the online document, so edits stay in the buffer.
            var buffered = new ParameterDocument(map, _session, new Obtanix.DataAccess.BufferedEditing.ParameterBuilder(_document, () => false), null, new ChangeStatus());
            var edited = buffered.Parameter(new ParameterName("Speed"));
            edited.UpdateValue();
            Assert.Equal(new TextValue("10"), edited.TextValue);

            // The edit only marks the buffered parameter as changed; reading Speed from the online
            // document still gives 10.
            edited.WriteValue(new TextValue("70"), null);
            Assert.True(edited.HasChanges);
            Assert.Equal(new TextValue("10"), Read("Speed").TextValue);

            string failure = null;
            var finished = false;
            // The writer copies the buffered edits into the online document. Here it finishes
            // before Start returns, with no failure message, and Speed then reads 70.
            buffered.GetParameterWriter(_document, () => finished = true, message => failure = message).Start();
            Assert.Null(failure);
            Assert.True(finished);
            Assert.Equal(new TextValue("70"), Read("Speed").TextValue);

            // A writer disposed while its write is pending no longer hears of the session.
            var context = new FoundationTests.RecordingContext();
            var previous = SynchronizationContext.Current;
            string lost = null;
            ParameterWriter writer;
            // The context is installed only while the writer is created and started, so it is the
            // one the writer's answers are posted to; the finally restores the previous one.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                writer = new ParameterWriter(new List<IParameter> { _document.GetStructureParameter(new ParameterName("Valve")) }, _document, () => { }, message => lost = message);
                writer.Start();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // Disposing the writer and then the session before any posted work runs must not reach
            // the failure callback.
            writer.Dispose();
            _session.Dispose();
            Assert.Null(lost);
        }

        [Fact]
        public void ArrayWritesTheDevicesFormOfItsValues()
        {
            var scaled = _document.GetArrayParameter(new ParameterName("Scaled"));
            scaled.ValueUpdated += _ => { };
            scaled.UpdateValue();
            // The device holds 15 and 20, which show as 1.5 and 2.
            Assert.Equal(new TextValue(new[] { 1.5, 2 }), scaled.TextValue);
            // Writing element 0 alone stores its device form (0.7 becomes 7) and leaves element 1
            // at 20.
            scaled.WriteValues(0, new[] { new TextValue("0.7") }, null);
            Assert.Equal(new TextValue(new[] { 7.0, 20 }), _session.Device.Read(new ParameterName("Scaled")));
            Assert.Equal(new TextValue(new[] { 0.7, 2 }), scaled.TextValue);

            var locked = _document.GetArrayParameter(new ParameterName("Locked"));
            // A read-only array refuses the monotonic write with InvalidOperationException, and
            // the device keeps its values.
            Assert.Throws<InvalidOperationException>(() => locked.WriteMonotonicValues(new TextValue(new[] { 10.0, 20 }), null));
            Assert.Equal(new TextValue(new[] { 0.0, 50 }), _session.Device.Read(new ParameterName("Locked")));
        }

        [Fact]
        public void BufferedArrayShowsTheOnlineValues()
        {
            // A buffered document over the same session; its array must show the same scaled
            // values as the online one.
            var buffered = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump 1"), _document.SidDocument), _session,
                new Obtanix.DataAccess.BufferedEditing.ParameterBuilder(_document, () => true), null, new ChangeStatus());
            var scaled = buffered.GetArrayParameter(new ParameterName("Scaled"));
            scaled.ValueUpdated += _ => { };
            scaled.UpdateValue();
            Assert.Equal(new TextValue(new[] { 1.5, 2 }), scaled.TextValue);
        }

        [Fact]
        public void FunctionCommandsWaitForTheirPermissiveAndConfirmation()
        {
            string disabled = null;
            var purge = new FunctionCommand(new FunctionCommandDescriptor { Function = new ParameterName("Purge") }, null, _document, "Sure?");
            // Permit is False, so the disabled callback gets the permissive's message and nothing
            // starts invoking.
            purge.Invoke(null, null, null, message => disabled = message, () => { }, message => { });
            Assert.Equal("Purging is not permitted", disabled);
            Assert.False(purge.Invoking);

            string asked = null;
            Action proceed = null;
            var restart = new FunctionCommand(new FunctionCommandDescriptor { Function = new ParameterName("Restart") }, null, _document, "Sure?");
            // The confirm callback gets the function's own message and an action to go on; nothing
            // is invoked until that action runs.
            restart.Invoke(null, null, (message, confirmed) => { asked = message; proceed = confirmed; }, null, () => { }, message => { });
            Assert.Equal("Restart the pump?", asked);
            Assert.False(restart.Invoking);
            proceed();
            Assert.True(restart.Invoking);

            var saved = false;
            // Built with no descriptor, only a delegate taking completion and failure callbacks.
            // Invoke runs it, and its call of complete reaches the completion callback passed to
            // Invoke.
            var native = new FunctionCommand(null, (complete, failed) => { saved = true; complete(); return null; }, _document, "Sure?");
            var completed = false;
            native.Invoke(null, null, null, null, () => completed = true, message => { });
            Assert.True(saved && completed);
        }

        [Fact]
        public void StructureFieldWritesItsFieldIntoTheStructure()
        {
            // The field parameter is checked the same way as the bit field: one read reaches the
            // later handler exactly once.
            Assert.Equal(1, UpdatesBehindASilentHandler("Valve.Position"));

            var position = Assert.IsType<StructureFieldParameter>(Read("Valve.Position"));
            // Two separate counters check that each Changed handler runs exactly once for the
            // write.
            var changes = new int[2];
            position.Changed += _ => changes[0]++;
            position.Changed += _ => changes[1]++;
            Assert.Equal(new TextValue("40"), position.TextValue);
            Assert.False(position.IsValidValue(new TextValue("140")));

            bool? written = null;
            // The field write is awaited with an event and a five-second limit instead of being
            // checked right after the call.
            var answered = new ManualResetEventSlim();
            position.WriteValue(new TextValue("55"), succeeded => { written = succeeded; answered.Set(); });
            Assert.True(answered.Wait(5000));
            Assert.True(written);
            Assert.Equal(new[] { 1, 1 }, changes);
            // Only Position changes inside the structure; Open keeps True.
            Assert.Equal(new TextValue(new[] { new TextValue("55"), new TextValue("True") }), _document.GetStructureParameter(new ParameterName("Valve")).TextValue);
        }

        /// <summary>The write is answered on the writer's synchronization context, once the structure has taken it.</summary>
        [Fact]
        public void StructureWriteIsAnsweredOnTheWritersContext()
        {
            var context = new FoundationTests.RecordingContext();
            var previous = SynchronizationContext.Current;
            bool? written = null;
            // The write must see the recording context when it is called, so the context is set
            // just around the call and restored in the finally.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                _document.GetStructureParameter(new ParameterName("Valve")).WriteValue(new TextValue(new[] { new TextValue("10"), new TextValue("False") }), succeeded => written = succeeded);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // The answer is posted rather than run inline, so written stays null until RunPosted
            // runs it on this thread.
            Assert.True(context.Posted.Wait(5000));
            Assert.Null(written);
            context.RunPosted();
            Assert.True(written);
        }

        [Fact]
        public void LookupTableIndexValuesStayInOrder()
        {
            var table = _document.GetTableParameter(new ParameterName("Curve"));
            // Every index and output array needs a listener and its own read before the table
            // counts as valued.
            foreach (var array in table.Value.Arrays)
            {
                array.ValueUpdated += _ => { };
                array.UpdateValue();
            }
            Assert.True(table.IsValued);
            var index = table.IndexArrays[0];
            Assert.True(index.IsValidValue(1, new TextValue("60")));
            // 100 equals the next element, and strict order rules it out at position 1; 120 also
            // lies above the maximum, so writing it throws.
            Assert.False(index.IsValidValue(1, new TextValue("100")));
            Assert.Throws<ArgumentException>(() => index.WriteValues(1, new[] { new TextValue("120") }, null));

            bool? written = null;
            // Writes elements 1 and 2 together, giving 0, 20, 30, which keeps the order.
            index.WriteValues(1, new[] { new TextValue("20"), new TextValue("30") }, succeeded => written = succeeded);
            Assert.True(written);
            Assert.Equal(new TextValue(new[] { 0.0, 20, 30 }), index.TextValue);
            Assert.False(index.IsWriting);
            // The output array is not order-restricted, so 1 is accepted at element 2 even though
            // it breaks increasing order.
            Assert.True(table.OutputArray.IsValidValue(2, new TextValue("1")));
            // A value rebuilt from the same arrays must be equal and hash alike, so the set keeps
            // only one entry.
            Assert.Single(new HashSet<LookupTableValue> { table.Value, new LookupTableValue(table.Value.Arrays.ToArray()) });
        }

        [Fact]
        public void ComputedParameterFollowsAndWritesItsBase()
        {
            // One read from a file is subscribed to before its base is found.
            new ComputedParameter().ValueUpdated += _ => { };
            var flow = Assert.IsType<ComputedParameter>(Read("Flow"));
            // Speed 10 gives 10 × 0.5 + 1 = 6.
            Assert.Equal(new TextValue("6"), flow.TextValue);
            Assert.True(flow.IsValidValue(new TextValue("51")));
            // 51 maps back to Speed (51 − 1) / 0.5 = 100, inside the range; 60 would need 118 and
            // is refused.
            Assert.False(flow.IsValidValue(new TextValue("60")));
            flow.WriteValue(new TextValue("26"), null);
            Assert.Equal(new TextValue("50"), _document.Parameter(new ParameterName("Speed")).TextValue);
            Assert.Equal(new TextValue("26"), flow.TextValue);
        }

        [Fact]
        public void BitFieldWritesItsBitsIntoTheBase()
        {
            Assert.Equal(1, UpdatesBehindASilentHandler("Running"));

            // Status 2 has the bit Running reads clear, so Running starts False.
            var running = Assert.IsType<BitFieldParameter>(Read("Running"));
            Assert.Equal(new TextValue("False"), running.TextValue);
            running.WriteValue(new TextValue("True"), null);
            // The written bit is added to the base, so Status goes from 2 to 3.
            Assert.Equal(new TextValue("3"), _document.Parameter(new ParameterName("Status")).TextValue);
            // Only boolean text is valid for a bit field, so "2" is refused.
            Assert.False(running.IsValidValue(new TextValue("2")));
        }
    }
}

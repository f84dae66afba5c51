/*
 * Drives the data layer end to end against one simulated pump: the constructor builds a SID
 * document holding settings, an array, functions of the current and three legacy kinds, security
 * parameters and an event-status parameter, hands it to a SimulatedDevice, connects a
 * SimulatedNetwork and opens the device's parameter document. Each test then works on that
 * document or device and checks the effect through the simulated device, which the test can also
 * read and write directly. Asynchronous operations are turned into blocking checks by waiting on a
 * ManualResetEventSlim with a five-second limit. xUnit builds a new instance for each test, so
 * every test starts from a freshly connected network, and Dispose disconnects it.
 */
using System;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Simulation;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace Tests
{
    /// <summary>The jobs of the data layer, through a simulated network of one device.</summary>
    public class DeviceJobTests : IDisposable
    {
        /// <summary>
        /// The simulated device behind the network; tests read and write it directly to check what
        /// the document did.
        /// </summary>
        private readonly SimulatedDevice _pump;
        private readonly SimulatedNetwork _network;
        private readonly Device _device;
        /// <summary>
        /// Set by the ParameterDocumentAvailable handler during construction; it stays null if the
        /// document never becomes available.
        /// </summary>
        private IParameterDocument _document;

        public DeviceJobTests()
        {
            var sid = new SidDocument("PUMP-2.1", "Pump control");
            // Speed is a setting limited to 0 through 100 with an initial value of 10, and it is
            // the parameter most tests write.
            sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Speed"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("10"), IsSetting = true,
                Minimum = new RangeLimitDescriptor(true, new TextValue("0")), Maximum = new RangeLimitDescriptor(true, new TextValue("100"))
            });
            // A two-element float array whose initial elements are 1.5 and 2.
            sid.Add(new ParameterDescriptor
            {
                Name = new ParameterName("Gains"), DataTypeDescriptor = new ArrayDescriptor(2) { DataTypeDescriptor = new FloatDescriptor() }, InitialValue = new TextValue(new[] { 1.5, 2 })
            });
            sid.Add(new FunctionDescriptor
            {
                Name = new ParameterName("Purge"),
                InvokeParameterDescriptor = new ParameterDescriptor { Name = new ParameterName("Purge.Invoke"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("0") }
            });
            // The invoke parameter is looked up from the added function and also added as a plain
            // parameter, so the document holds Purge.Invoke; Dose's invoke parameter, below, is
            // not added this way.
            sid.Add((ParameterDescriptor)((FunctionDescriptor)sid.FunctionDescriptors[new ParameterName("Purge")]).InvokeParameterDescriptor);
            sid.Add(new FunctionDescriptor
            {
                Name = new ParameterName("Dose"),
                InvokeParameterDescriptor = new ParameterDescriptor { Name = new ParameterName("Dose.Invoke"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("0") },
                // A bit of a parameter this control application lacks.
                ParameterDescriptors = { new ParameterDescriptor { Name = new ParameterName("Dose.Mode"), DataTypeDescriptor = new BitFieldBooleanDescriptor(), BitFieldBaseParameterName = new ParameterName("Dose.Flags") } }
            });
            // Writing Limit needs security level 3, which the login with password 1234 grants.
            sid.Add(new ParameterDescriptor { Name = new ParameterName("Limit"), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("5"), WriteSecurityLevel = 3 });
            // Legacy functions whose parameters only their descriptors hold.
            ParameterDescriptor Integer(string name) => new ParameterDescriptor { Name = new ParameterName(name), DataTypeDescriptor = new IntegerDescriptor(), InitialValue = new TextValue("0") };
            sid.Add(new LegacyFunction1Descriptor
            {
                Name = new ParameterName("Flush"), InvokeParameterDescriptor = Integer("Flush.Invoke"), ResultParameterDescriptor = Integer("Flush.Result"),
                ParameterDescriptors = { [new ParameterName("Flush.Time")] = Integer("Flush.Time") }
            });
            sid.Add(new LegacyFunction2Descriptor { Name = new ParameterName("Home"), InvokeParameterDescriptor = Integer("Home.Invoke") });
            sid.Add(new LegacyFunction3Descriptor { Name = new ParameterName("Park"), InvokeParameterDescriptor = Integer("Park.Invoke") });
            // Unlike Integer, this adds the descriptor to the document before returning it, so the
            // security parameters exist both as document parameters and in the security
            // descriptor.
            ParameterDescriptor Security(string name, IDataTypeDescriptor type, string initial)
            {
                var descriptor = new ParameterDescriptor { Name = new ParameterName(name), DataTypeDescriptor = type, InitialValue = new TextValue(initial) };
                sid.Add(descriptor);
                return descriptor;
            }
            sid.SecurityDescriptor = new SecurityDescriptor
            {
                ServlinkAuthenticationType = SecurityDescriptor.AuthenticationTypes.DirectSecurity,
                ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor
                {
                    LevelDescriptor = Security("Security.Level", new IntegerDescriptor(), "0"),
                    PasswordDescriptor = Security("Security.Password", new StringDescriptor { MaximumLength = 8 }, ""),
                    RandomNumberDescriptor = Security("Security.Random", new IntegerDescriptor(), "0")
                }
            };
            sid.SupportsServlinkSecurity = true;
            // Severity is constant: its value comes from each event's descriptor, while Time is
            // supplied when an event is raised.
            var severity = new EventStatusDescriptor.AttributeDescriptor { Name = new ParameterName("Severity"), IsConstant = true };
            // Event 3 carries the constant severity High, and the Reset command is what the
            // document test uses to clear it.
            sid.Add(new EventStatusDescriptor
            {
                Name = new ParameterName("Alarms"),
                Attributes = { severity, new EventStatusDescriptor.AttributeDescriptor { Name = new ParameterName("Time") } },
                Events = { new EventStatusDescriptor.EventDescriptor { Id = 3, ConstantAttributeValues = { [severity.Name] = new TextValue("High") } } },
                Commands = { new EventStatusDescriptor.CommandDescriptor { Name = new ParameterName("Reset") } }
            });
            // Save and lock commands are given empty descriptors;
            // FunctionsSaveValuesAndLockIORunOnTheDevice runs both.
            sid.SaveValuesCommand = new FunctionCommandDescriptor();
            sid.LockIOCommand = new FunctionCommandDescriptor();
            // Maps the password 1234 to security level 3; the security test's other password,
            // 9999, is rejected.
            _pump = new SimulatedDevice("pump-1", sid) { Passwords = { ["1234"] = 3 } };

            _network = new SimulatedNetwork(new SimulatedProtocolFactory(), _pump);
            string failure = null;
            // Connect reports a failure through the callback, so a null message afterwards means
            // the network came up.
            _network.Connect(false, message => failure = message);
            Assert.Null(failure);
            // The binding joins the session named pump-1 to the display name Pump 1, which the
            // registry test later matches views against.
            _device = _network.CreateDevice(new DeviceBinding(_network.GetSession("pump-1"), new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump 1"), sid)));
            // The handler is attached before OpenParameterDocument so that the document it
            // announces is captured in _document.
            _device.ParameterDocumentAvailable += document => _document = document;
            _device.OpenParameterDocument();
        }

        public void Dispose()
        {
            // Releases the network after every test, whichever way the test ended.
            _network.Disconnect();
        }

        [Fact]
        public void NetworkConnectsItsDevicesAndOpensTheirDocuments()
        {
            Assert.Equal(1, _network.ConnectedDeviceCount);
            Assert.Same(_device, Assert.Single(_network.Devices));
            Assert.NotNull(_document);
            Assert.Same(_pump.SidDocument, _document.SidDocument);
            Assert.Equal("Pump 1", _device.DeviceName.DefaultName);

            // Suspending and restoring communications are checked only to complete without
            // throwing.
            _network.SuspendCommunications();
            _network.RestoreCommunications();

            // Disconnect disposes each device, which raises Disposed, and leaves Devices empty.
            var disposed = false;
            _device.Disposed += _ => disposed = true;
            _network.Disconnect();
            Assert.True(disposed);
            Assert.Empty(_network.Devices);
        }

        [Fact]
        public void RegistryHandsEachUserTheDocumentOfItsDevice()
        {
            var registry = new ParameterDocumentUserRegistry();
            // One view is bound to the connected pump and one to a device the network lacks; the
            // two views below register independently and take a document from any device.
            var pumpView = new View { DeviceName = new DeviceName("Pump 1") };
            var valveView = new View { DeviceName = new DeviceName("Valve 1") };
            registry.RegisterParameterDocumentUser(pumpView, () => null);
            registry.RegisterParameterDocumentUser(valveView, () => null);
            var leaving = new View();
            // The leaving view unregisters itself from inside its own delivery, and watching,
            // which is registered after it, must still receive the document.
            leaving.Available = () => registry.UnregisterIndependentParameterDocumentUser(leaving);
            var watching = new View();
            registry.RegisterIndependentParameterDocumentUser(leaving, () => null);
            registry.RegisterIndependentParameterDocumentUser(watching, () => null);
            Assert.Null(pumpView.Document);

            // The document was opened in the constructor, yet attaching the registry delivers it
            // at once: the pump view and the independent watcher receive it, while the valve view,
            // bound to another device name, does not.
            _device.ParameterDocumentAvailable += registry.ParametersAvailable;
            Assert.Same(_document, pumpView.Document);
            Assert.Null(valveView.Document);
            Assert.Same(_document, watching.Document);

            // Withdrawing the document clears it from the view that held it.
            registry.ParametersUnavailable(_document);
            Assert.Null(pumpView.Document);
        }

        /// <summary>
        /// Records the last document delivered to it; the registry reads DeviceName to match it to
        /// a device.
        /// </summary>
        private class View : IParameterDocumentUser, IDeviceAssociate
        {
            public DeviceName DeviceName { get; set; }
            public IParameterDocument Document { get; private set; }
            public Action Available { get; set; }
            public void ParametersAvailable(IParameterDocument document, IParameterPollingGroupProvider pollingGroupProvider)
            {
                Document = document;
                // Runs after Document is set, so the hook sees the delivered document.
                Available?.Invoke();
            }
            public void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider) => Document = null;
            public void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider) { }
            public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider) { }
            public void Unregister(ParameterDocumentUserRegistry registry) { }
        }

        [Fact]
        public void DocumentReadsAndWritesTheDevicesValues()
        {
            var speed = _document.Parameter(new ParameterName("Speed"));
            // UpdateValue reads the device before TextValue is checked; the value 10 is the
            // descriptor's initial value.
            speed.UpdateValue();
            Assert.Equal(new TextValue("10"), speed.TextValue);
            speed.WriteValue(new TextValue("42"), null);
            Assert.Equal(new TextValue("42"), _pump.Read(new ParameterName("Speed")));

            // Raises event 3 with 12:00 as its Time attribute; the severity is not passed because
            // it is constant.
            _pump.RaiseEvent(new ParameterName("Alarms"), new TextValue("3"), new TextValue("12:00"));
            var alarms = _document.GetEventStatusParameter(new ParameterName("Alarms"));
            IStructure[] reported = null;
            // StatusChanged hands over the events that are active after an update, so reported
            // holds one event here.
            alarms.StatusChanged += events => reported = events;
            alarms.UpdateValue();
            var alarm = Assert.Single(reported);
            // Attributes are read by position: 0 is the constant Severity and 1 is the Time given
            // when raising.
            Assert.Equal(new TextValue("High"), alarms.ExtractAttributeValue(alarm, alarms.Descriptor.Attributes[0]));
            Assert.Equal(new TextValue("12:00"), alarms.ExtractAttributeValue(alarm, alarms.Descriptor.Attributes[1]));
            // Sending Reset for event 3 clears it, and StatusChanged fires again with no events
            // before Command returns.
            alarms.Command(alarms.Descriptor.Commands[0], new[] { 3 });
            Assert.Empty(reported);

            var gains = _document.GetArrayParameter(new ParameterName("Gains"));
            gains.ValueUpdated += _ => { };
            gains.UpdateValue();
            Assert.Equal(new TextValue(new[] { 1.5, 2 }), gains.TextValue);
            // Writes from index 1 on, so only the second gain changes and the first stays 1.5.
            gains.WriteValues(1, new[] { new TextValue("2.5") }, null);
            Assert.Equal(new TextValue(new[] { 1.5, 2.5 }), _pump.Read(new ParameterName("Gains")));
        }

        [Fact]
        public void RefusedWriteLetsLaterWritesRun()
        {
            // Limit needs level 3 and nobody has logged in, so the write throws; the next write
            // must still go through.
            Assert.Throws<InvalidOperationException>(() => _document.Parameter(new ParameterName("Limit")).WriteValue(new TextValue("6"), null));
            _document.Parameter(new ParameterName("Speed")).WriteValue(new TextValue("42"), null);
            Assert.Equal(new TextValue("42"), _pump.Read(new ParameterName("Speed")));
        }

        [Fact]
        public void PollingGroupDeliversTheDevicesNewValues()
        {
            var speed = _document.Parameter(new ParameterName("Speed"));
            var seen = new ManualResetEventSlim();
            speed.ValueUpdated += parameter => { if (speed.TextValue.Equals(new TextValue("77"))) seen.Set(); };
            // The group polls at a rate of 20 through update groups made by the network's protocol
            // factory.
            using var polling = new ParameterPollingGroup(20, (session, rate, updated) => _network.ApplicationProtocolFactory.CreateUpdateGroup(session, rate, updated));
            speed.AddToPollingGroup(polling, this);

            // The device is changed directly, without the document, so only polling can bring 77
            // to the handler, which then sets the event.
            _pump.Write(new ParameterName("Speed"), new TextValue("77"));
            Assert.True(seen.Wait(5000));

            // A group reports the rounds it was asked for, and no parameter's leaving.
            var rounds = 0;
            var group = new UpdateGroup(1, _ => rounds++);
            group.Add(speed, this);
            group.Add(_document.Parameter(new ParameterName("Limit")), this);
            group.Remove(speed, this);
            Assert.Equal(0, rounds);
            group.UpdateParameters();
            Assert.Equal(1, rounds);
        }

        [Fact]
        public void SecurityLogsInAtThePasswordsLevelAndOut()
        {
            var security = Assert.IsType<Obtanix.DataAccess.Security.DASecurity>(_device.Security);
            // Runs a log-in or log-out and blocks until one of its callbacks fires, returning
            // succeeded or the failure message; if neither fires within five seconds, the test
            // fails.
            string Attempt(Action<Action, Action<string>> logInOrOut)
            {
                var done = new ManualResetEventSlim();
                string result = null;
                logInOrOut(() => { result = "succeeded"; done.Set(); }, message => { result = message; done.Set(); });
                Assert.True(done.Wait(5000));
                return result;
            }

            // No login has happened yet, so level 3 is not authorized.
            Assert.False(security.AuthorizedAt(3));
            // A second security object on the same session starts high-priority monitoring with a
            // handler that ignores what it reports.
            new Obtanix.DataAccess.Security.DASecurity(_network.GetSession("pump-1")).EnableHiPriorityMonitoring(_ => { });
            // A wrong password yields Invalid Password and grants no level at all, not even 1.
            Assert.Equal("Invalid Password", Attempt((ok, failed) => security.LogIn(new Obtanix.DataAccess.Security.DASecurityLoginOperation("9999"), ok, failed)));
            Assert.False(security.AuthorizedAt(1));
            Assert.Equal("succeeded", Attempt((ok, failed) => security.LogIn(new Obtanix.DataAccess.Security.DASecurityLoginOperation("1234"), ok, failed)));
            // 1234 grants exactly its mapped level 3: authorization holds at 3 but not at 4.
            Assert.True(security.AuthorizedAt(3));
            Assert.False(security.AuthorizedAt(4));
            _device.SuspendObservers();
            _device.RestoreObservers();
            Assert.Equal("succeeded", Attempt((ok, failed) => security.LogOut(ok, failed)));
            // Logging out drops authorization below level 1.
            Assert.False(security.AuthorizedAt(1));
        }

        [Fact]
        public void FunctionsSaveValuesAndLockIORunOnTheDevice()
        {
            // The function has run once its invoke parameter, which is polled, shows ready again;
            // the second time its invoke parameter holds a value from the start.
            Assert.Null(Invoke("Purge", null));
            Assert.Null(Invoke("Purge", null));

            // Speed is changed first so that the save has a new value to carry into SavedValues.
            _document.Parameter(new ParameterName("Speed")).WriteValue(new TextValue("55"), null);
            var saved = false;
            // In this setup SaveValues completes before it returns, so saved is already true; the
            // failure callback throws so that the test fails with the device's message.
            _document.SaveValues(() => saved = true, message => throw new Exception(message), null, null, null);
            Assert.True(saved);
            Assert.Equal(new TextValue("55"), _pump.SavedValues[new ParameterName("Speed")]);

            var locked = false;
            _document.LockIO(() => locked = true, message => throw new Exception(message), null, null, null);
            // Both the callback and the device's own flag must show the lock.
            Assert.True(locked && _pump.IsIOLocked);
        }

        [Fact]
        public void LegacyFunctionsFinishTheirHandshakes()
        {
            // Flush passes 30 to its Time parameter, which then holds 30 on the device.
            Assert.Null(Invoke("Flush", new[] { new TextValue("30") }));
            Assert.Equal(new TextValue("30"), _pump.Read(new ParameterName("Flush.Time")));
            // Home and Park are the other two legacy kinds; each must finish its handshake without
            // a failure message.
            Assert.Null(Invoke("Home", new[] { new TextValue("2") }));
            Assert.Null(Invoke("Park", new[] { new TextValue("2") }));
            // Dose fails with a message naming Dose.Mode rather than completing.
            Assert.Equal("Function Parameter: Dose.Mode is not available in this control application.", Invoke("Dose", new[] { new TextValue("True") }));
        }

        /// <summary>Invokes the function and waits for it: null when it succeeded, else why it failed.</summary>
        private string Invoke(string function, TextValue[] values)
        {
            var done = new ManualResetEventSlim();
            string failure = null;
            // Each call builds a new command, so Purge's second run starts from a fresh
            // FunctionCommand.
            var command = new FunctionCommand(new FunctionCommandDescriptor { Function = new ParameterName(function) }, null, _document, function + "?");
            // done.Set serves as the success callback, and the failure callback records the
            // message before releasing the wait.
            command.Invoke(values, null, null, null, done.Set, message => { failure = message; done.Set(); });
            Assert.True(done.Wait(5000), function + " did not finish");
            // Invoking must be cleared once either callback has fired.
            Assert.False(command.Invoking);
            return failure;
        }
    }
}

// The network and protocol of the device stand-in (see SimulatedDevice.cs): Connect opens a
// session with each simulated device; the protocol builds parameters over the simulated value
// caches and groups their updates.
using System;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Simulation
{
    public class SimulatedNetwork : NetworkBase
    {
        private readonly SimulatedDevice[] _devices;
        private readonly SimulatedProtocolFactory _protocolFactory;

        public SimulatedNetwork(SimulatedProtocolFactory protocolFactory, params SimulatedDevice[] devices)
            : base(new ParameterDocumentBuilder(protocolFactory, null), null)
        {
            _protocolFactory = protocolFactory;
            _devices = devices;
        }

        public override IApplicationProtocolFactory ApplicationProtocolFactory => _protocolFactory;

        public override INetworkProperties Properties => null;

        public override void Connect(bool interfaceDescriptionRequired, Action<string> connectFailed)
        {
            foreach (var device in _devices)
            {
                var session = new SimulatedSession(device);
                AddSession(session);
                session.Connect();
            }
            SignalStatusChanged();
        }

        public override string ToString()
        {
            return "Simulated: " + string.Join(", ", _devices.Select(d => d.DeviceId));
        }
    }

    public class SimulatedProtocolFactory : IApplicationProtocolFactory
    {
        public IParameterBuilder ParameterBuilder { get; } = new SimulatedParameterBuilder();

        public bool IsCompatible(IProtocolProperties protocolProperties) => true;

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated)
        {
            return new UpdateGroup(priority, updated);
        }

        public void Dispose()
        {
        }
    }

    public class SimulatedParameterBuilder : IParameterBuilder
    {
        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new BasicParameter(new SimulatedValueCache((SimulatedSession)session, descriptor), descriptor, paramDocument);

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new ArrayParameter(new SimulatedArrayCache((SimulatedSession)session, descriptor), descriptor, paramDocument);

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new StructureParameter(new SimulatedStructureCache((SimulatedSession)session, descriptor), descriptor, paramDocument.ParameterWriteScheduler);

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
            => new SimulatedEventStatusParameter((SimulatedSession)session, descriptor);

        public ILogicManagerParameter LogicManagerParameter(Obtanix.Sid.LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            => new LogicManagerParameter(new SimulatedLogicManagerCache((SimulatedSession)session, descriptor), descriptor, paramDocument);

        public bool IsCompatibleWithSession(ISession session) => session is SimulatedSession;
    }
}

/*
 * Creates each kind of parameter object from its descriptor for a given session, and reports
 * whether it can work with a session at all. Most factory methods also take the parameter document
 * the result belongs to. EventStatusParameter takes only the session.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public interface IParameterBuilder
    {
        IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);
        IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);
        IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session);
        ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument paramDocument);
        StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession _session, IParameterDocument paramDocument);
        bool IsCompatibleWithSession(ISession session);
    }
}

/*
 * Builds the parameter objects of a buffered-editing document. Each basic, array or structure
 * parameter is wrapped around a local value cache that reads from the online parameter document
 * given at construction. Every cache shares the same allowUpdate delegate, so one switch decides
 * whether online values may overwrite buffered ones. Event status and logic manager parameters are
 * refused with an exception.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.BufferedEditing
{
    public class ParameterBuilder : IParameterBuilder
    {
        private readonly IParameterDocument _onlineParameterDocument;

        public ParameterBuilder(IParameterDocument onlineParameterDocument, Func<bool> allowUpdate)
        {
            _onlineParameterDocument = onlineParameterDocument;
            _allowUpdate = allowUpdate;
        }

        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument parameterDocument)
        {
            // parameterDocument is the document that will own the new parameter; the cache reads
            // from the online document instead.
            return new BasicParameter(new BasicParameterValueCache(session, descriptor, _onlineParameterDocument, _allowUpdate), descriptor, parameterDocument);
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument parameterDocument)
        {
            return new ArrayParameter(new ArrayParameterValueCache(session, descriptor, _onlineParameterDocument, _allowUpdate), descriptor, parameterDocument);
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
        {
            throw new Exception("EventStatus parameters are not supported in buffered editing");
        }

        public ILogicManagerParameter LogicManagerParameter(LogicManagerDescriptor descriptor, ISession session, IParameterDocument parameterDocument)
        {
            throw new Exception("LogicManager parameters are not supported in buffered editing");
        }

        public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument parameterDocument)
        {
            // A structure parameter takes the owning document's write scheduler, not the document
            // itself.
            return new StructureParameter(new StructureParameterValueCache(session, descriptor, _onlineParameterDocument, _allowUpdate), descriptor, parameterDocument.ParameterWriteScheduler);
        }

        public bool IsCompatibleWithSession(ISession session)
        {
            return true;
        }

        private Func<bool> _allowUpdate;
    }
}

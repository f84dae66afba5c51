/*
 * Buffered-editing variant of the base value cache for a single parameter. Values come from the
 * online parameter matched by the descriptor, and writes complete locally at once and mark the
 * cache changed. Online updates may overwrite the value only when allowUpdate returns true or
 * nothing is valued yet. The online subscription is added on the first UpdateValue and removed by
 * BeUnvalued.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.BufferedEditing
{
    class BasicParameterValueCache : Obtanix.DataAccess.BasicParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;

        private readonly IBasicParameter _onlineParameter;

        private bool _listeningToOnlineUpdates;

        public BasicParameterValueCache(ISession session, ParameterDescriptor descriptor, IParameterDocument onlineParameterDocument, Func<bool> allowUpdate)
            : base(session, descriptor)
        {
            _descriptor = descriptor;

            _onlineParameter = onlineParameterDocument.Parameter(_descriptor);

            _allowUpdate = allowUpdate;
        }

        public BasicParameterValueCache(BasicParameterValueCache other)
            : base(other)
        {
            // The copy shares the online parameter and the allowUpdate delegate, but its listening
            // flag starts false, so it subscribes its own handler on its first UpdateValue.
            _descriptor = other._descriptor;
            _onlineParameter = other._onlineParameter;
            _allowUpdate = other._allowUpdate;
        }

        public override IBasicParameterValueCache Clone()
        {
            return new BasicParameterValueCache(this);
        }

        public override bool IsWriting
        {
            get { return false; }
        }

        public override void BeUnvalued()
        {
            _onlineParameter.ValueUpdated -= OnlineParameterValueUpdated;
            _listeningToOnlineUpdates = false;
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            // There is no device round trip: the base is told at once that the write succeeded,
            // and then the cache is flagged as changed.
            WriteOperationFinished(true, value);

            SetChanged(true);
        }

        protected override void BeginWrite2(TextValue value, int priority, object writeLock = null)
        {
            WriteOperationFinished(true, value);

            SetChanged(true);
        }

        public override void UpdateValue(int priority)
        {
            if (false == _listeningToOnlineUpdates)
            {
                _onlineParameter.ValueUpdated += OnlineParameterValueUpdated;
                _listeningToOnlineUpdates = true;
            }
            if (_allowUpdate())
            {
                _onlineParameter.UpdateValue();
            }
            else
            {
                if (IsValued == true)
                {
                    // Updates are disallowed and a value is present, so the current value is fed
                    // back through ReadValueFinished and nothing is read online.
                    ReadValueFinished(true, TextValue);
                }
                else
                {
                    _onlineParameter.UpdateValue();
                }

            }
        }

        private Func<bool> _allowUpdate;

        private void OnlineParameterValueUpdated(IUpdateValue param)
        {
            if (_allowUpdate() || (IsValued == false))
            {
                if (_onlineParameter.IsValued)
                {
                    ReadValueFinished(true, _onlineParameter.TextValue);
                }
                else
                {
                    ReadValueFinished(false, null);
                }
            }
        }

        public override void AbortReadRequest()
        {
        }

        protected override void AbortWrite()
        {
        }

        public override void ClearChanges()
        {
            // Calls the base BeUnvalued, not this class's override, so the online subscription
            // stays in place.
            base.BeUnvalued();
            base.ClearChanges();
        }
    }
}

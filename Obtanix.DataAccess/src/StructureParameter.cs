/*
 * Holds a structured parameter whose whole value lives in an IStructureParameterValueCache, and
 * reads or replaces single fields by index through the descriptor's data type. It relays the
 * cache's ValueUpdated and Changed notifications to its own subscribers and stamps the update
 * time. When nobody listens any more, it tells the cache to become unvalued. Writes are checked,
 * then queued on a ParameterWriteScheduler; every path reports WriteFinished back to the
 * scheduler. WriteValue with a document copies this value into the same-named structure of that
 * document, waiting for a value first when needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;


namespace Obtanix.DataAccess
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class StructureParameter : IParameter, IUpdateValue, System.Runtime.Serialization.ISerializable
    {
        [JsonProperty(PropertyName = "Descriptor")]
        private readonly StructureParameterDescriptor _descriptor;
        /// <summary>
        /// Not serialized. Deserialized takes it from the parameter document instead.
        /// </summary>
        private ParameterWriteScheduler _parameterWriteScheduler;
        /// <summary>
        /// Whether this list is empty decides whether UpdateValue reaches the cache and whether the
        /// cache stays valued.
        /// </summary>
        private Action<IUpdateValue> _valueUpdated;
        private Action<IParameter> _changed;

        /// <summary>
        /// Set to local DateTime.Now on each cache update, and can be overwritten through the
        /// property.
        /// </summary>
        private DateTime _valueUpdatedTime;

        /// <summary>
        /// The single source of the value, the flags, the session and change tracking.
        /// </summary>
        [JsonProperty(PropertyName = "ValueCache")]
        private IStructureParameterValueCache _valueCache;

        /// <summary>
        /// Holds the pending state of WriteValue with a document. A second call before the first
        /// completes overwrites these two fields.
        /// </summary>
        private StructureParameter _asychronousWriteParameter;
        private WriteFinishedDelegate _asychronousWriteFinished;

        public StructureParameter(IStructureParameterValueCache structureParameterValueCache, StructureParameterDescriptor descriptor, ParameterWriteScheduler parameterWriteScheduler)
        {
            _valueCache = structureParameterValueCache;
            // The cache is hooked at once, so its updates flow to subscribers from construction
            // onward.
            _valueCache.ValueUpdated += ValueCacheUpdated;
            _descriptor = descriptor;
            _parameterWriteScheduler = parameterWriteScheduler;
        }

        /// <summary>
        /// Does not hook the cache. Deserialized does that hooking for deserialized instances.
        /// </summary>
        [JsonConstructor]
        public StructureParameter()
        { }

        /// <summary>
        /// Restores only the descriptor and the cache. The scheduler and the cache hook come from
        /// Deserialized.
        /// </summary>
        protected StructureParameter(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            _descriptor = (StructureParameterDescriptor)info.GetValue("_descriptor", typeof(StructureParameterDescriptor));
            _valueCache = (IStructureParameterValueCache)info.GetValue("_valueCache", typeof(IStructureParameterValueCache));
        }

        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_valueCache", _valueCache);
        }

        [System.Runtime.Serialization.OnDeserialized]
        public void Deserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Rehooks the cache and takes the scheduler from the document. The context must be a
            // DocumentSerializationContext, or the cast throws.
            _valueCache.ValueUpdated += ValueCacheUpdated;
            var paramDoc = (IParameterDocument)((DocumentSerializationContext)context.Context).RetrieveTemporary(null, "IParameterDocument");
            _parameterWriteScheduler = paramDoc.ParameterWriteScheduler;
        }

        /// <summary>
        /// Throws an InvalidOperationException when unvalued. Callers such as GetFieldValue inherit
        /// that rule.
        /// </summary>
        public TextValue TextValue
        {
            get
            {
                if (IsValued == false)
                {
                    throw new InvalidOperationException("Parameter is not valued");
                }

                return _valueCache.TextValue;
            }
        }

        public StructureParameterDescriptor Descriptor
        {
            get
            {
                return _descriptor;
            }
        }

        public ISession Session
        {
            get
            {
                return _valueCache.Session;
            }
            set
            {
                _valueCache.Session = value;
            }
        }

        /// <summary>
        /// With no subscriber a fresh value would only be dropped again by SignalValueUpdated, so
        /// no request is made.
        /// </summary>
        public void UpdateValue()
        {
            if (_valueUpdated == null)
            {
                return;
            }
            _valueCache.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            if (_valueUpdated == null)
            {
                return;
            }
            _valueCache.UpdateValue(priority);
        }

        public ParameterName Name
        {
            get { return _descriptor.Name; }
        }

        public bool IsWriteable
        {
            get { return !_descriptor.IsReadOnly; }
        }


        public bool IsWriting
        {
            get { return _valueCache.IsWriting; }
        }

        /// <summary>
        /// The scheduler slot is also released, so a queued write does not stay blocked.
        /// </summary>
        public void AbortWriteRequest()
        {
            _valueCache.AbortWriteRequest();
            _parameterWriteScheduler.WriteFinished(this);
        }

        public bool IsValued
        {
            get { return _valueCache.IsValued; }
        }

        /// <summary>
        /// Both unvalued gives true and exactly one valued gives false. Only when both are valued
        /// are the values compared.
        /// </summary>
        public bool HasSameValueAs(IParameter other)
        {
            var otherParameter = other as StructureParameter;

            if (otherParameter == null)
            {
                return false;
            }

            if (!IsValued)
            {
                return !otherParameter.IsValued;
            }
            return otherParameter.IsValued && object.Equals(TextValue, otherParameter.TextValue);
        }


        /// <summary>
        /// Comparability is judged by field count alone, not by the field types.
        /// </summary>
        public bool IsComparableTo(IParameter otherParam)
        {
            var param = otherParam as StructureParameter;

            return param != null && Descriptor.Fields.Count == param.Descriptor.Fields.Count;
        }

        public bool IsReadRestricted
        {
            get { return _valueCache.IsReadRestricted; }
        }

        public bool IsWriteRestricted
        {
            get { return _valueCache.IsWriteRestricted; }
        }

        public bool IsHidden
        {
            get { return _descriptor.IsHidden; }
        }

        public bool IsDifferentFromInitialValue
        {
            get
            {
                return !TextValue.Equals(Descriptor.InitialValue);
            }
        }

        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                // Duplicates are skipped. A new handler is called at once when a value already
                // exists.
                if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), value) >= 0)
                {
                    return;
                }

                _valueUpdated += value;
                //If the value is already valued, we want to immediately signal value updated
                if (IsValued)
                {
                    value(this);
                }
            }
            remove
            {
                _valueUpdated -= value;
                //If we have no other subscribers, then we want to signal to the cache that it can become unvalued
                if (_valueUpdated == null)
                {
                    BeUnvalued();
                }
            }
        }

        /// <summary>
        /// Adds the handler with no immediate callback, even when the parameter is valued.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), valueUpdated) >= 0)
            {
                return;
            }

            _valueUpdated += valueUpdated;
        }

        public DateTime ValueUpdatedTime
        {
            get
            {
                return _valueUpdatedTime;
            }
            set
            {
                _valueUpdatedTime = value;
            }
        }

        /// <summary>
        /// Deliberately writes nothing for the structure as a whole.
        /// </summary>
        public void Export(IExportFormatter formatter, string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }

        public string[] GetMatchingValues(Regex regex)
        {
            // Returns an empty array when unvalued, instead of throwing through TextValue.
            if (IsValued)
            {
                return TextValue.GetMatches(regex);
            }
            else
            {
                return new string[0];
            }
        }

        public bool HasChanges
        {
            get { return _valueCache.HasChanges; }
        }

        public event Action<IParameter> Changed
        {
            add
            {
                _changed += value;
                // The cache is hooked once, whatever the number of handlers.
                _valueCache.Changed -= SignalChanged;
                _valueCache.Changed += SignalChanged;
            }
            remove
            {
                // The cache is unhooked only when the last handler is removed.
                _changed -= value;
                if (_changed == null)
                    _valueCache.Changed -= SignalChanged;
            }
        }

        private void SignalChanged()
        {
            if (_changed != null)
            {
                _changed(this);
            }
        }

        void ValueCacheUpdated(IUpdateValue updateValue)
        {
            // The time is stamped before signalling, so handlers already see the new time.
            _valueUpdatedTime = DateTime.Now;
            SignalValueUpdated();
        }

        /// <summary>
        /// With no subscribers, an update immediately makes the cache unvalued again.
        /// </summary>
        void SignalValueUpdated()
        {
            if (_valueUpdated != null)
            {
                _valueUpdated(this);
            }
            else
            {
                BeUnvalued();
            }
        }

        private void BeUnvalued()
        {
            _valueCache.BeUnvalued();
        }

        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            // The target is found by this parameter's name in the other document. When it is
            // missing, the write is traced and reported as failed at once.
            _asychronousWriteParameter = parameterDocument.GetStructureParameter(_descriptor.Name);
            _asychronousWriteFinished = writeFinished;
            if (_asychronousWriteParameter == null)
            {
                Trace.WriteLine(string.Format("Parameter {0} could not be written because it could not be found.", _descriptor.Name));
                writeFinished(false);
                return;
            }

            if (IsValued)
            {
                ValueUpdatedForAsynchronousWrite(this);
                return;
            }

            // When unvalued, the code subscribes first so that UpdateValue sees a subscriber and
            // asks the cache for a value. The write then happens in the callback.
            ValueUpdated += ValueUpdatedForAsynchronousWrite;
            UpdateValue();
        }

        void ValueUpdatedForAsynchronousWrite(IUpdateValue parameter)
        {
            // The value is read before unsubscribing, because removing the last subscriber makes
            // the cache unvalued. Afterwards the pending state is cleared and the cache's changes
            // are reset.
            _asychronousWriteParameter.WriteValue(IsValued ? TextValue : null, _asychronousWriteFinished);
            ValueUpdated -= ValueUpdatedForAsynchronousWrite;
            _asychronousWriteParameter = null;
            _asychronousWriteFinished = null;
            _valueCache.ClearChanges();
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            // Uses a priority of 1 when none is given.
            WriteValue(value, writeFinished, 1, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            try
            {
                // The checks run in order: writeable, then write restriction, then parsability.
                // Any failure is caught below and rethrown.
                if (!IsWriteable)
                {
                    throw new InvalidOperationException("The parameter is not writable");
                }

                if (IsWriteRestricted)
                {
                    throw new InvalidOperationException("Not authorized to write");
                }

                if (!IsValidValue(value))
                {
                    throw new ArgumentException("Invalid value");
                }

                // The scheduler decides when the callback runs, optionally under the caller's
                // write lock.
                _parameterWriteScheduler.ScheduleWrite(this, writeLockNew =>
                {
                    try
                    {
                        _valueCache.WriteValue(value, succeeded =>
                        {
                            // The scheduler slot is released before the caller's callback runs, on
                            // both success and failure.
                            _parameterWriteScheduler.WriteFinished(this);

                            if (writeFinished != null)
                            {
                                writeFinished(succeeded);
                            }
                        }, priority);
                    }
                    catch (Exception ex)
                    {
                        // An exception from the cache write is not rethrown. It frees the slot, is
                        // traced and is reported as a failure.
                        _parameterWriteScheduler.WriteFinished(this);

                        Trace.WriteLine(string.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, ex.Message), "Data Access");

                        if (writeFinished != null)
                        {
                            writeFinished(false);
                        }
                    }
                }, writeLock);
            }
            catch (Exception exc)
            {
                // Wraps the validation failures and any exception thrown synchronously by
                // ScheduleWrite in a plain Exception with the message, keeping the original as the
                // inner exception.
                var errMessage = string.Format("Write to parameter ({0}) failed: {1}.", _descriptor.Name, exc.Message);
                Trace.WriteLine(errMessage, "Data Access");
                throw new Exception(errMessage, exc);
            }
        }

        public TextValue GetFieldValue(int fieldIndex)
        {
            // Reads TextValue, so it throws when unvalued. The data type extracts the field at the
            // given index.
            return _descriptor.DataType.ExtractFieldValue(TextValue, fieldIndex);
        }

        public TextValue InsertFieldValue(TextValue fieldValue, int fieldIndex)
        {
            // Returns a new whole value with the field at that index replaced. The cache is not
            // modified.
            return _descriptor.DataType.InsertFieldValue(TextValue, fieldValue, fieldIndex);
        }

        public bool IsValidValue(TextValue inputValue)
        {
            // Only parsability is checked; this type applies no write constraint.
            return _descriptor.DataType.CanParse(inputValue);
        }

    }
}

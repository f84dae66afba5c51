/*
 * Presents one field of a StructureParameter as a standalone basic, numeric parameter. A read
 * takes the parent's whole value and extracts the field at the descriptor's index. A write formats
 * the new field value, splices it into the parent's current value and sends the whole structure to
 * the parent's WriteValue. Session, flags, update requests, polling and Changed all go to the
 * parent. ValueUpdated is relayed through one handler hooked on the parent. The write constraint
 * comes from the parameter document, either at construction or after deserialization.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Has no value or cache of its own. Any two instances built on the same parent read and write
    /// the same structure.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class StructureFieldParameter : IBasicParameter, IBasicOrArrayParameter, IUpdateValue, IParameter, INumericParameter, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Supplies the field's Index, data type, name, units and initial value. Json.NET
        /// serializes it under "Descriptor".
        /// </summary>
        [JsonProperty(PropertyName = "Descriptor")]
        private readonly StructureFieldParameterDescriptor _descriptor;
        /// <summary>
        /// Holds the local subscribers. It is neither written by GetObjectData nor opted in for
        /// JSON, so a deserialized instance starts with none.
        /// </summary>
        private Action<IUpdateValue> _valueUpdatedDelegate;

        /// <summary>
        /// Every read, write and state query is routed through this parent.
        /// </summary>
        [JsonProperty(PropertyName = "BaseParameter")]
        private readonly StructureParameter _structureParameter;
        
        /// <summary>
        /// Builds the write constraint from the document and the field descriptor, then chains to
        /// the three-argument constructor.
        /// </summary>
        public StructureFieldParameter(StructureFieldParameterDescriptor descriptor, StructureParameter structureParameter, IParameterDocument paramDocument):this(descriptor, BasicParameter.CreateWriteConstraint(paramDocument, descriptor), structureParameter)
        {}

        /// <summary>
        /// The JSON and ISerializable constructors keep this default until Deserialized replaces
        /// it. The three-argument constructor stores its argument exactly as given.
        /// </summary>
        private IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;

        public StructureFieldParameter(StructureFieldParameterDescriptor descriptor, IWriteConstraint writeConstraint, StructureParameter structureParameter)
        {
            // A null descriptor or null parent is rejected with an ArgumentException that carries
            // no message.
            if (descriptor == null || structureParameter == null)
            {
                throw new ArgumentException();
            }
            _descriptor = descriptor;
           _structureParameter = structureParameter;
            _writeConstraint = writeConstraint; 
        }

        /// <summary>
        /// Sets nothing itself, so the write constraint keeps its default value.
        /// </summary>
        [JsonConstructor]
        public StructureFieldParameter()
        {}

        /// <summary>
        /// Used by Clone. The copy shares the same descriptor, constraint and parent references, so
        /// it has no separate value.
        /// </summary>
        StructureFieldParameter(StructureFieldParameter other)
            : this(other._descriptor, other.WriteConstraint, other._structureParameter)
        { }

        /// <summary>
        /// Restores only the descriptor and the parent. The write constraint is rebuilt in
        /// Deserialized, and no subscribers are restored.
        /// </summary>
        protected StructureFieldParameter(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            _descriptor = (StructureFieldParameterDescriptor) info.GetValue("_descriptor", typeof(StructureFieldParameterDescriptor));
            _structureParameter = (StructureParameter)info.GetValue("_structureParameter", typeof(StructureParameter));
        }

        /// <summary>
        /// These keys must match the ones the serialization constructor reads back.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
            info.AddValue("_structureParameter", _structureParameter);
        }

        /// <summary>
        /// Requires the streaming context's Context to be a DocumentSerializationContext. Any other
        /// object makes the cast throw.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        public void Deserialized(System.Runtime.Serialization.StreamingContext context)
        {
            var paramDoc = (IParameterDocument)((DocumentSerializationContext)context.Context).RetrieveTemporary(null, "IParameterDocument");
            // The constraint is rebuilt from the current document rather than stored, so it
            // reflects that document's settings.
            _writeConstraint = BasicParameter.CreateWriteConstraint(paramDoc, _descriptor);
        }

        public ParameterDescriptor Descriptor
        {
            get
            {
                return _descriptor;
            }
        }

        public IWriteConstraint WriteConstraint
        {
            get
            {
                return _writeConstraint;
            }
        }

        public string WriteConstraintString
        {
            get
            {
                return _writeConstraint.ToString();
            }
        }

        public uint NonVolatileGroupId
        {
            get { return _descriptor.NonVolatileGroupId; }
        }

        public string GetWriteConstraintString(string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            return _writeConstraint.ToString(numberFormat, cultureInfo);
        }

        public string Units
        {
            get
            {
                return _descriptor.Units;
            }

            set
            {
                // Writes into the descriptor, which clones share, so the change is visible to
                // every instance built on that descriptor.
                _descriptor.Units = value;
            }
        }

        /// <summary>
        /// Reads TextValue, so it throws whenever the parent is not valued. Only numeric data types
        /// use the number format and culture.
        /// </summary>
        public string ValueAsString(string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            if(_descriptor.DataTypeDescriptor is INumericDescriptor)
            {
                return ((INumericDescriptor)_descriptor.DataTypeDescriptor).Format(TextValue, numberFormat, cultureInfo);
            }
            else
            {
                return TextValue.AsString();
            }
        }

        public IBasicParameter Clone()
        {
            return new StructureFieldParameter(this);
        }

        public void AbortWriteRequest()
        {
            _structureParameter.AbortWriteRequest();
        }

        /// <summary>
        /// Copies the whole parent structure into the other document, not just this field.
        /// </summary>
        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            _structureParameter.WriteValue(parameterDocument, writeFinished);
        }

        /// <summary>
        /// InsertIntoBase reads the parent's current value, so the parent must be valued. The other
        /// fields are written back unchanged.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            _structureParameter.WriteValue(InsertIntoBase(value), writeFinished, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            _structureParameter.WriteValue(InsertIntoBase(value), writeFinished, priority, writeLock);
        }

        /// <summary>
        /// Identical to the overload above.
        /// </summary>
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
           _structureParameter.WriteValue(InsertIntoBase(value), writeFinished, priority, writeLock);
        }

        /// <summary>
        /// Parsing is checked against the field's own data type first. A null constraint then
        /// accepts any parsable value.
        /// </summary>
        public bool IsValidValue(TextValue inputValue)
        {
            if (!Descriptor.DataTypeDescriptor.CanParse(inputValue))
            {
                return false;
            }

            return _writeConstraint == null ? true : _writeConstraint.IsValid(inputValue);
        }

        public bool IsValidPartialValue(TextValue inputValue)
        {
            return Descriptor.DataTypeDescriptor.IsPartialInputValid(inputValue);
        }

        /// <summary>
        /// Always true, because the value is derived from the parent structure.
        /// </summary>
        public bool IsDerived
        {
            get { return true; }
        }

        public ISession Session
        {
            get
            {
                return _structureParameter.Session;
            }
            set
            {
                _structureParameter.Session = value;
            }
        }

        /// <summary>
        /// The parent ignores this call when it has no ValueUpdated subscribers.
        /// </summary>
        public void UpdateValue()
        {
            _structureParameter.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            _structureParameter.UpdateValue(priority);
        }

        public ParameterName Name
        {
            get { return _descriptor.Name; }
        }


        /// <summary>
        /// For example, with Index 2 this calls parent.GetFieldValue(2) and rewraps the string with
        /// the parent value's culture. The parent's TextValue throws if it is not valued.
        /// </summary>
        public TextValue TextValue
        {
            get 
            {
                return new TextValue(_structureParameter.GetFieldValue(_descriptor.Index).AsString(), _structureParameter.TextValue.CultureInfo);
            }
        }

        public bool IsWriteable
        {
            get { return _structureParameter.IsWriteable; }
        }

        public bool IsWriting
        {
            get { return _structureParameter.IsWriting; }
        }

        public bool IsValued
        {
            get { return _structureParameter.IsValued; }
        }

        public bool HasSameValueAs(IParameter other)
        {
            var otherBasic = other as IBasicParameter;
            // Accepts any IBasicParameter, not only fields. A non-basic argument gives false
            // without reading either value.
            return otherBasic == null ? false : TextValue.Equals(otherBasic.TextValue);
        }

        public bool IsComparableTo(IParameter otherParam)
        {
            return (otherParam is IBasicParameter);
        }

        public bool IsReadRestricted
        {
            get { return _structureParameter.IsReadRestricted; }
        }

        public bool IsWriteRestricted
        {
            get { return _structureParameter.IsWriteRestricted; }
        }

        public bool IsHidden
        {
            get { return _descriptor.IsHidden; }
        }

        /// <summary>
        /// Compares against the field descriptor's initial value and throws if the parent is not
        /// valued.
        /// </summary>
        public bool IsDifferentFromInitialValue
        {
            get
            {
                return !TextValue.Equals(Descriptor.InitialValue);
            } 
        }

        /// <summary>
        /// Duplicate handlers are ignored. The first subscriber hooks the parent's ValueUpdated,
        /// and the parent calls back at once if it is valued. A later subscriber alone gets an
        /// immediate callback here instead.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                // A handler counts as a duplicate when it is delegate-equal to an existing one,
                // meaning the same target and method.
                if (_valueUpdatedDelegate != null && Array.IndexOf(_valueUpdatedDelegate.GetInvocationList(), value) >= 0)
                {
                    return;
                }

                _valueUpdatedDelegate += value;

                //Subscribe when this is first subscriber
                if (_valueUpdatedDelegate.GetInvocationList().Length == 1 && _structureParameter != null)
                {
                    // The parent's add accessor calls back at once when it is valued. That
                    // callback reaches only this first handler, through SignalValueUpdated.
                    _structureParameter.ValueUpdated += BaseParameterValueUpdated;
                }
                else if (_structureParameter.IsValued)
                {
                    value(this);
                }
            }
            remove
            {
                // Once the last handler is gone the parent is unhooked. The parent then makes its
                // cache unvalued if it has no other subscribers left.
                _valueUpdatedDelegate -= value;
                //Unsubscribe when no more subscribers
                if (_valueUpdatedDelegate == null && _structureParameter != null)
                {
                    _structureParameter.ValueUpdated -= BaseParameterValueUpdated;
                }
            }
        }

        /// <summary>
        /// This does not call back. The first handler hooks the parent, without its immediate
        /// callback either.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            if (_valueUpdatedDelegate != null && Array.IndexOf(_valueUpdatedDelegate.GetInvocationList(), valueUpdated) >= 0)
            {
                return;
            }

            // Must be tested before the handler is added below, because a null list is what marks
            // the first subscriber.
            if (_valueUpdatedDelegate == null && _structureParameter != null)
            {
                _structureParameter.SubscribeValueUpdatedNoImmediateCallback(BaseParameterValueUpdated);
            }

            _valueUpdatedDelegate += valueUpdated;
        }

        public DateTime ValueUpdatedTime
        {
            get
            {
                // The time is stored on the parent, so setting it here changes it for the
                // structure and all of its fields.
                return _structureParameter.ValueUpdatedTime;
            }
            set
            {
                _structureParameter.ValueUpdatedTime = value;
            }
        }

        public override string ToString()
        {
            return _descriptor.Name.DisplayName;
        }

        public override int GetHashCode()
        {
            // Only the name is hashed, while Equals also requires equal descriptors and the same
            // parent.
            return Name.GetHashCode();
        }

        public override bool Equals(object other)
        {
            var otherParam = other as StructureFieldParameter;
            if (otherParam == null)
            {
                return false;
            }

            return _descriptor.Equals(otherParam._descriptor) && _structureParameter.Equals(otherParam._structureParameter);
        }

        public void Export(IExportFormatter formatter, string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            // Renders the name, the formatted field value and the units. It throws if the parent
            // is unvalued.
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            // Registers the parent itself, so polling any field refreshes the whole structure.
            _structureParameter.AddToPollingGroup(pollingGroup, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            _structureParameter.RemoveFromPollingGroup(pollingGroup, user);
        }

        public string[] GetMatchingValues(Regex regex)
        {
            // Always returns an empty array, whatever the regex.
            return new string[0];
        }

        public bool HasChanges
        {
            get { return _structureParameter.HasChanges; }
        }

        public event Action<IParameter> Changed
        {
            add
            {
                // Handlers are attached to the parent, so they receive the parent, not this field,
                // as their argument.
                _structureParameter.Changed += value;
            }
            remove
            {
                _structureParameter.Changed -= value;
            }
        }

        /// <summary>
        /// Returns the parent's whole value with one field replaced, and does not change the parent
        /// itself. Numeric values are reformatted with the invariant culture and no number format
        /// before insertion, so the inserted text carries no culture-specific separators.
        /// </summary>
        private TextValue InsertIntoBase(TextValue fieldValue)
        {
            var numeric = _descriptor.DataTypeDescriptor as INumericDescriptor;
            var fieldString = numeric != null ? numeric.Format(fieldValue, null, System.Globalization.CultureInfo.InvariantCulture) : fieldValue.AsString();
            return _structureParameter.InsertFieldValue(new TextValue(fieldString), _descriptor.Index);
        }
        
        /// <summary>
        /// Runs only when the parent reports an update, and fans out to the local subscribers with
        /// this field as the sender.
        /// </summary>
        private void SignalValueUpdated()
        {
            if(_structureParameter != null && _valueUpdatedDelegate != null)
            {
                _valueUpdatedDelegate(this);
            }
        }

        private void BaseParameterValueUpdated(IUpdateValue baseParameter)
        {
            SignalValueUpdated();
        }

        #region INumericParameter Implementation

        /// <summary>
        /// Formats the given value, not the current one. Non-numeric types return the raw string.
        /// </summary>
        public string Format(TextValue value, string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            return (_descriptor.DataTypeDescriptor is INumericDescriptor) ? 
                    ((INumericDescriptor)_descriptor.DataTypeDescriptor).Format(value, numberFormat, cultureInfo)
                :
                value.AsString();
        }

        /// <summary>
        /// If the incremented string fails the write constraint, the constraint's Maximum is
        /// returned instead. For example, with a maximum of 100 and an incremented value of 105,
        /// the result is 100, formatted with the given format and culture.
        /// </summary>
        public string GetIncrementedValue(string numberFormat, System.Globalization.CultureInfo cultureInfo, uint incrementPercentage)
        {
            var current = TextValue;
            // Rejects a null or non-numeric current value before DataTypeAsNumeric checks the data
            // type.
            VerifyArgumentToNumericOperation(current);
            var incremented = DataTypeAsNumeric.Increment(current, numberFormat, cultureInfo, incrementPercentage);
            return _writeConstraint.IsValid(new TextValue(incremented, cultureInfo)) ? incremented : 
                (_descriptor.DataTypeDescriptor as INumericDescriptor).Format(_writeConstraint.Maximum, numberFormat, cultureInfo);
        }

        public string GetDecrementedValue(string numberFormat, System.Globalization.CultureInfo cultureInfo, uint decrementPercentage)
        {
            var current = TextValue;
            VerifyArgumentToNumericOperation(current);
            var decremented = DataTypeAsNumeric.Decrement(current, numberFormat, cultureInfo, decrementPercentage);
            // This is the mirror of the increment: an invalid result falls back to the
            // constraint's Minimum.
            return _writeConstraint.IsValid(new TextValue(decremented, cultureInfo)) ? decremented :
                (_descriptor.DataTypeDescriptor as INumericDescriptor).Format(_writeConstraint.Minimum, numberFormat, cultureInfo);
        }

        /// <summary>
        /// Unlike increment and decrement, the result here is not clamped to the write constraint.
        /// The same holds for the three operations below.
        /// </summary>
        public string GetAddedValue(TextValue addValue, string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            var current = TextValue;
            VerifyArgumentToNumericOperation(current);
            return DataTypeAsNumeric.Add(current, numberFormat, cultureInfo, addValue);
        }

        public string GetSubtractedValue(TextValue subtractValue, string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            var current = TextValue;
            VerifyArgumentToNumericOperation(current);
            return DataTypeAsNumeric.Subtract(current, numberFormat, cultureInfo, subtractValue);
        }

        public string GetMultipliedValue(TextValue multiplyValue, string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            var current = TextValue;
            VerifyArgumentToNumericOperation(current);
            return DataTypeAsNumeric.Multiply(current, numberFormat, cultureInfo, multiplyValue);
        }

        public string GetDividedValue(TextValue divideValue, string numberFormat, System.Globalization.CultureInfo cultureInfo)
        {
            var current = TextValue;
            VerifyArgumentToNumericOperation(current);
            return DataTypeAsNumeric.Divide(current, numberFormat, cultureInfo, divideValue);
        }

        /// <summary>
        /// Throws an InvalidOperationException naming the parameter when the field's data type is
        /// not numeric.
        /// </summary>
        INumericDescriptor DataTypeAsNumeric
        {
            get
            {
                var dataType = _descriptor.DataTypeDescriptor as INumericDescriptor;
                if (dataType == null)
                {
                    throw new InvalidOperationException(String.Format("Parameter {0} does not support numeric operations.", _descriptor.Name));
                }

                return dataType;
            }
        }

        void VerifyArgumentToNumericOperation(TextValue value)
        {
            if (value == null || !value.IsNumeric)
            {
                throw new InvalidOperationException("Can't perform operation on non-numeric value.");
            }
        }
        #endregion INumericParameter Implementation
    }
}

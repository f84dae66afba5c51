/*
 * Presents a numeric parameter whose value is derived from another numeric "base" parameter in the
 * same parameter document. Reads run the base's text value through the descriptor's expression,
 * and writes and validation run through its inverse. ComputedParameter resolves the base by name
 * in Initialize, either at construction or once document deserialization finishes, and forwards
 * polling, sessions, change tracking and writes to it. Value update notifications are relayed from
 * the base only while local handlers exist. ComputedWriteConstraint maps the base's range limits
 * through the same expression, so limits, checks and formatting are all in computed units.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

using System.Globalization;

using Newtonsoft.Json;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.DataSerialization;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Only members marked JsonProperty go into JSON; binary serialization goes through
    /// ISerializable and stores the descriptor alone.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    public class ComputedParameter : IBasicParameter, INumericParameter, ISerializable
    {
        /// <summary>
        /// Holds the name, expression, limits and data type; the limits are rewritten in Initialize
        /// when the base is writeable.
        /// </summary>
        [JsonProperty(PropertyName = "Descriptor")]
        private readonly ParameterDescriptor _descriptor;

        /// <summary>
        /// Null until Initialize resolves it; many members dereference it without a check, so they
        /// must not be used before then.
        /// </summary>
        [JsonProperty(PropertyName = "BaseParameter")]
        private INumericParameter _baseParameter;

        /// <summary>
        /// Local handlers, kept separate so the base subscription exists only while at least one
        /// handler is registered.
        /// </summary>
        private System.Action<IUpdateValue> _valueUpdated;
        /// <summary>
        /// Stays the null constraint unless the base is writeable when Initialize runs.
        /// </summary>
        private IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;

        /// <summary>
        /// Fails fast with InvalidOperationException if the data type is not numeric, then resolves
        /// the base from paramDoc.
        /// </summary>
        public ComputedParameter(ParameterDescriptor descriptor, IParameterDocument paramDoc)
        {
            if(!(descriptor.DataTypeDescriptor is INumericDescriptor))
            {
                throw new InvalidOperationException(string.Format("Parameter {0} does not support numeric operations.", descriptor.Name));
            }
            _descriptor = descriptor;
            Initialize(paramDoc);
        }

        /// <summary>
        /// Leaves all fields for Json.NET to fill; the base is replaced later by
        /// JsonDeserializationFinished.
        /// </summary>
        [JsonConstructor]
        public ComputedParameter() 
        {
        }

        /// <summary>
        /// Used by Clone: the base is cloned so the copy does not share it, but the descriptor and
        /// write constraint objects are shared and handlers are not carried over.
        /// </summary>
        private ComputedParameter(ComputedParameter other)
        {
            _descriptor = other._descriptor;
            _baseParameter = (INumericParameter) other._baseParameter.Clone();
            _writeConstraint = other._writeConstraint;
        }

        /// <summary>
        /// Must run before any value, write or constraint member is used.
        /// </summary>
        private void Initialize(IParameterDocument paramDoc)
        {
            // The 'as' cast turns a base that exists but is not numeric into the same not-found
            // error.
            _baseParameter = paramDoc.Parameter(_descriptor.ComputedBaseParameterName) as INumericParameter;
            if(_baseParameter == null)
            {
                string Msg = string.Format("Base Parameter {0} not found in parameter document.", _descriptor.ComputedBaseParameterName);
                System.Diagnostics.Trace.WriteLine(Msg);
                throw new NullReferenceException(Msg);
            }

            // Limits are derived only for a writeable base. Example: with an expression x*10 and
            // base limits 0 to 5, the computed limits become 0 and 50, and each keeps the base
            // limit's inclusive flag.
            if(_baseParameter.IsWriteable)
            {
                _descriptor.Minimum = new RangeLimitDescriptor(
                    _baseParameter.Descriptor.Minimum.Inclusive,
                    new TextValue(this.DataTypeAsNumeric.FormatValue(this.ComputeValue(_baseParameter.Descriptor.Minimum.ConstantValue), CultureInfo.InvariantCulture)));

                _descriptor.Maximum = new RangeLimitDescriptor(
                    _baseParameter.Descriptor.Maximum.Inclusive,
                    new TextValue(this.DataTypeAsNumeric.FormatValue(this.ComputeValue(_baseParameter.Descriptor.Maximum.ConstantValue), CultureInfo.InvariantCulture)));

                // The constraint's constructor assigns the descriptor's Minimum and Maximum again
                // with round-trip formatting, so those are the values that remain.
                _writeConstraint = CreateWriteConstraint(_descriptor);
            }

            // Covers handlers added before the base was known, such as during deserialization,
            // when the add accessor could not hook the base.
            if(_valueUpdated != null)
            {
                _baseParameter.ValueUpdated += BaseParameterValueUpdated;
            }
        }

        /// <summary>
        /// Binary path: only the descriptor is read, and the base is resolved once the whole
        /// document is deserialized, because it may not exist yet at this point.
        /// </summary>
        protected ComputedParameter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (ParameterDescriptor) info.GetValue("_descriptor", typeof(ParameterDescriptor));

            // Without a DocumentSerializationContext the base is never resolved for this instance.
            DocumentSerializationContext docContext = context.GetAdditionalContext<DocumentSerializationContext>();
            if(docContext != null)
            {
                docContext.DeserializationFinished += BinaryDeserializationFinished;
            }
        }

        /// <summary>
        /// The finished hook is attached here only under JSON serialization; the binary path
        /// attaches it in the serialization constructor.
        /// </summary>
        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            if(context.UsingJsonSerialization())
            {
                DocumentSerializationContext docContext = context.GetAdditionalContext<DocumentSerializationContext>();
                if(docContext != null)
                {
                    docContext.DeserializationFinished += JsonDeserializationFinished;
                }
            }
        }

        /// <summary>
        /// Looks up the document stored as a temporary under "IParameterDocument" and re-resolves
        /// the base by name, replacing any base read from JSON.
        /// </summary>
        private void JsonDeserializationFinished(DocumentSerializationContext context)
        {
            IParameterDocument paramDoc = (IParameterDocument) context.RetrieveTemporary(null, "IParameterDocument");
            Initialize(paramDoc);
        }

        private void BinaryDeserializationFinished(DocumentSerializationContext context)
        {
            IParameterDocument paramDoc = (IParameterDocument) context.RetrieveTemporary(null, "IParameterDocument");
            Initialize(paramDoc);
        }

        /// <summary>
        /// Writes only the descriptor; the base link is rebuilt from the document on load.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_descriptor", _descriptor);
        }

        #region IBasicParameter implementation
        
        public ParameterName Name
        {
            get { return _descriptor.Name; }
        }
        
        public TextValue TextValue
        {
            // Computed in the base value's culture with no number format; non-numeric base text is
            // passed through unchanged.
            get { return new TextValue(ComputeValue(_baseParameter.TextValue, null, _baseParameter.TextValue.CultureInfo), _baseParameter.TextValue.CultureInfo); }
        }
        
        public bool IsHidden
        {
            get { return _descriptor.IsHidden; }
        }
        
        /// <summary>
        /// The base is subscribed only for the first local handler, and a handler that is already
        /// registered is ignored.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                // Verify that we have not already handled this update method
                if((_valueUpdated != null) && (Array.IndexOf(_valueUpdated.GetInvocationList(), value) >= 0))
                {
                    return;
                }

                _valueUpdated += value;

                // Subscribe to the base value
                if(_valueUpdated.GetInvocationList().Length == 1 && _baseParameter != null)
                {
                    // The first handler gets no immediate callback from this accessor.
                    _baseParameter.ValueUpdated += BaseParameterValueUpdated;
                }
                else if (_baseParameter != null && _baseParameter.IsValued)
                {
                    // A later handler is called at once with the current value when the base
                    // already has one, since the base is already hooked.
                    value(this);
                }
            }

            remove
            {
                _valueUpdated -= value;

                // Unsubscribe
                if(_valueUpdated == null && _baseParameter != null)
                {
                    // Dropping the last handler releases the base subscription.
                    _baseParameter.ValueUpdated -= BaseParameterValueUpdated;
                }
            }
        }

        /// <summary>
        /// This does not call back. The first handler hooks the base, without its immediate
        /// callback either; before the base is resolved, Initialize hooks it.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            // Verify that we have not already handled this update method
            if((_valueUpdated != null) && (Array.IndexOf(_valueUpdated.GetInvocationList(), valueUpdated) >= 0))
            {
                return;
            }

            // Hooks the base only when this is the first handler and the base is already resolved.
            if(_valueUpdated == null && _baseParameter != null)
            {
                _baseParameter.SubscribeValueUpdatedNoImmediateCallback(BaseParameterValueUpdated);
            }

            _valueUpdated += valueUpdated;
        }
        
        /// <summary>
        /// Raised with this computed parameter as the sender, not the base.
        /// </summary>
        private void SignalValueUpdated()
        {
            if(_valueUpdated != null)
            {
                _valueUpdated(this);
            }
        }

        public DateTime ValueUpdatedTime
        {
            get { return _baseParameter.ValueUpdatedTime; }
            set { _baseParameter.ValueUpdatedTime = value; }
        }
        
        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            _baseParameter.AddToPollingGroup(pollingGroup, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            _baseParameter.RemoveFromPollingGroup(pollingGroup, user);
        }
        
        public string[] GetMatchingValues(Regex regex)
        {
            return new string[0]; // Not suitable for a ComputedParameter
        }
        
        public bool HasChanges
        {
            get { return _baseParameter.HasChanges; }
        }

        /// <summary>
        /// Handlers attach directly to the base, so they fire on base changes, and unsubscribing
        /// must go through the same base.
        /// </summary>
        public event Action<IParameter> Changed
        {
            add { _baseParameter.Changed += value; }
            remove { _baseParameter.Changed -= value; }
        }
        
        public bool IsValued
        {
            get { return _baseParameter.IsValued; }
        }
        
        /// <summary>
        /// Compares computed text values, so any IBasicParameter with the same text counts as
        /// equal.
        /// </summary>
        public bool HasSameValueAs(IParameter other)
        {
            IBasicParameter basicparam = other as IBasicParameter;

            return basicparam != null && TextValue.Equals(basicparam.TextValue);
        }
        
        /// <summary>
        /// Compares the computed value, not the base value, with the descriptor's initial value.
        /// </summary>
        public bool IsDifferentFromInitialValue 
        { 
            get { return (!TextValue.Equals(Descriptor.InitialValue)); } 
        }
        
        public ParameterDescriptor Descriptor
        {
            get { return _descriptor; }
        }
        
        /// <summary>
        /// Reports false before the base is resolved.
        /// </summary>
        public bool IsReadRestricted
        {
            get { return _baseParameter != null && _baseParameter.IsReadRestricted; }
        }
        
        public bool IsWriteRestricted
        {
            get { return _baseParameter != null && _baseParameter.IsWriteRestricted; }
        }
        
        public IWriteConstraint WriteConstraint
        {
            get { return _writeConstraint; }
            set { _writeConstraint = value; }
        }
        
        public string WriteConstraintString 
        {
            get { return _writeConstraint.ToString(); }
        }

        public uint NonVolatileGroupId 
        {
            get { return _descriptor.NonVolatileGroupId; }
        }

        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
        {
            return _writeConstraint.ToString(numberFormat, cultureInfo);
        }

        /// <summary>
        /// Steps the computed value by the given percentage via the numeric data type. If the
        /// result fails the write constraint, the constraint's maximum is returned formatted
        /// instead, clamping the step at the upper limit.
        /// </summary>
        public string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            TextValue valueToIncrement = TextValue;
            VerifyArgumentToNumericOperation(valueToIncrement);

            TextValue incrementedValue = new TextValue(DataTypeAsNumeric.Increment(valueToIncrement, numberFormat, cultureInfo, incrementPercentage), cultureInfo);
            if (!_writeConstraint.IsValid(incrementedValue))
            {
                return DataTypeAsNumeric.Format(_writeConstraint.Maximum, numberFormat, cultureInfo);
            }

            return incrementedValue.AsString();
        }

        /// <summary>
        /// Mirror of GetIncrementedValue: a result that fails the constraint is replaced by the
        /// constraint's minimum.
        /// </summary>
        public string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            TextValue valueToDecrement = TextValue;
            VerifyArgumentToNumericOperation(valueToDecrement);

            TextValue decrementedValue = new TextValue(DataTypeAsNumeric.Decrement(valueToDecrement, numberFormat, cultureInfo, decrementPercentage), cultureInfo);
            if (!_writeConstraint.IsValid(decrementedValue))
            {
                return DataTypeAsNumeric.Format(_writeConstraint.Minimum, numberFormat, cultureInfo);
            }

            return decrementedValue.AsString();
        }

        /// <summary>
        /// Arithmetic works on the computed value, not the base value, and the result is not
        /// checked against the write constraint; subtract, multiply and divide behave the same way.
        /// </summary>
        public string GetAddedValue(TextValue addValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue valueToAdd = this.TextValue;
            this.VerifyArgumentToNumericOperation(valueToAdd);

            return this.DataTypeAsNumeric.Add(valueToAdd, numberFormat, cultureInfo, addValue);
        }

        public string GetSubtractedValue(TextValue subtractValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue valueToSubtract = this.TextValue;
            this.VerifyArgumentToNumericOperation(valueToSubtract);

            return this.DataTypeAsNumeric.Subtract(valueToSubtract, numberFormat, cultureInfo, subtractValue);
        }

        public string GetMultipliedValue(TextValue multiplyValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue valueToMultiply = this.TextValue;
            this.VerifyArgumentToNumericOperation(valueToMultiply);

            return this.DataTypeAsNumeric.Multiply(valueToMultiply, numberFormat, cultureInfo, multiplyValue);
        }

        public string GetDividedValue(TextValue divideValue, string numberFormat, CultureInfo cultureInfo)
        {
            TextValue valueToDivide = this.TextValue;
            this.VerifyArgumentToNumericOperation(valueToDivide);

            return this.DataTypeAsNumeric.Divide(valueToDivide, numberFormat, cultureInfo, divideValue);
        }

        private void VerifyArgumentToNumericOperation(TextValue value)
        {
            if (!value.IsNumeric)
            {
                throw new InvalidOperationException("Can't perform operation on non-numeric value.");
            }
        }

        /// <summary>
        /// Taken from this descriptor's read-only flag, independent of whether the base is
        /// writeable.
        /// </summary>
        public bool IsWriteable
        {
            get { return !_descriptor.IsReadOnly; }
        }
        
        public bool IsWriting
        {
            get { return _baseParameter.IsWriting; }
        }

        public string Units
        {
            get { return _descriptor.Units; }
            set { _descriptor.Units = value; }
        }
        
        /// <summary>
        /// The number format and culture apply to the computed result; the base text is read as is.
        /// </summary>
        public string ValueAsString(string numberFormat, CultureInfo cultureInfo)
        {
            return ComputeValue(_baseParameter.TextValue, numberFormat, cultureInfo);
        }
        
        public bool IsComparableTo(IParameter otherParam)
        {
            return otherParam is IBasicParameter;
        }

        /// <summary>
        /// Normalizes a computed value by mapping it back to base units and forward again, so the
        /// output follows the expression's rounding; non-numeric text is returned unchanged.
        /// </summary>
        public string Format(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            if(value.IsNumeric == false)
            {
                return value.AsString();
            }
            return ComputeValue(this.InverseCompute(value, cultureInfo), numberFormat, cultureInfo);
        }

        public IBasicParameter Clone()
        {
            return new ComputedParameter(this);
        }
        
        public void AbortWriteRequest()
        {
            _baseParameter.AbortWriteRequest();
        }
        
        public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
        {
            _baseParameter.WriteValue(parameterDocument, writeFinished);
        }

        /// <summary>
        /// Defaults to priority 1.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, 1, writeLock);
        }

        /// <summary>
        /// The value is in computed units and is converted with the inverse expression before the
        /// base write. An InvalidOperationException from either step is traced and rethrown with a
        /// timestamp and this parameter's name, keeping the original as the inner exception.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            try
            {
                _baseParameter.WriteValue(InverseCompute(value, value.CultureInfo), writeFinished, priority, writeLock);
            }
            catch (InvalidOperationException ex)
            {
                var errMsg = string.Format("{0}: Parameter ({1}) write failed: {2}.", DateTime.Now, _descriptor.Name, ex.Message);
                System.Diagnostics.Trace.WriteLine(errMsg);
                throw new InvalidOperationException(errMsg, ex);
            }
        }

        /// <summary>
        /// Same conversion as WriteValue, but exceptions pass through without wrapping.
        /// </summary>
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            _baseParameter.WriteValue2(InverseCompute(value, value.CultureInfo), writeFinished, priority, writeLock);
        }

        /// <summary>
        /// Valid only if the base accepts the inverse-mapped value and this constraint accepts the
        /// computed one; parse or range failures in the inverse mapping give false instead of an
        /// exception.
        /// </summary>
        public bool IsValidValue(TextValue inputValue)
        {
            try
            {
                return _baseParameter.IsValidValue(InverseCompute(inputValue, inputValue.CultureInfo)) && _writeConstraint.IsValid(inputValue);
            }
            catch(FormatException)
            {
                return false;
            }
            catch(ArgumentOutOfRangeException)
            {
                return false;
            }
        }
                
        /// <summary>
        /// Checks only the shape of the typed text with the numeric data type, without the
        /// expression or limits.
        /// </summary>
        public bool IsValidPartialValue(TextValue inputValue)
        {
            return DataTypeAsNumeric.IsPartialInputValid(inputValue);
        }

        public bool IsDerived
        {
            get { return true; } 
        }

        public override string ToString()
        {
            return _descriptor.Name.DisplayName;
        }

        /// <summary>
        /// The hash depends only on the name, so parameters with equal names hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _descriptor.Name.GetHashCode();
        }
        
        public ISession Session
        {
            get { return _baseParameter.Session; }
            set { _baseParameter.Session = value; }
        }

        public void UpdateValue()
        {
            if (_baseParameter != null)
            {
                _baseParameter.UpdateValue();
            }
        }

        public void UpdateValue(int priority)
        {
            if (_baseParameter != null)
            {
                _baseParameter.UpdateValue(priority);
            }
        }

        public void Export(Formatters.IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }

        /// <summary>
        /// Re-checks the numeric type on each use because the JSON constructor skips the check made
        /// in the public constructor.
        /// </summary>
        private INumericDescriptor DataTypeAsNumeric
        {
            get
            {
                INumericDescriptor numDescriptor = _descriptor.DataTypeDescriptor as INumericDescriptor;

                if(numDescriptor == null)
                {
                    throw new InvalidOperationException(string.Format("Parameter {0} does not support numeric operations.", _descriptor.Name));
                }
                return numDescriptor;
            }
        }

        /// <summary>
        /// Re-raises any base update as an update of this parameter.
        /// </summary>
        private void BaseParameterValueUpdated(IUpdateValue parameter)
        {
            SignalValueUpdated();
        }

        #endregion
        
        #region INumericParameter implementation
        
        /// <summary>
        /// Forward mapping from base units to computed units via the descriptor's expression.
        /// </summary>
        private double ComputeValue(TextValue value)
        {
            return _descriptor.ExpressionDescriptor.Evaluate(value);
        }

        private string ComputeValue(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            if(!value.IsNumeric)
            {
                return value.AsString();
            }
            // Formats the double with the culture's default pattern first, then reformats it
            // through the data type with the requested number format.
            return this.DataTypeAsNumeric.Format(new TextValue(ComputeValue(value).ToString(null, cultureInfo), cultureInfo), numberFormat, cultureInfo);
        }

        /// <summary>
        /// Maps a computed-unit value back to base units, parsed with cultureInfo and typed by the
        /// base's data type.
        /// </summary>
        private TextValue InverseCompute(TextValue value, CultureInfo cultureInfo)
        {
            return _descriptor.ExpressionDescriptor.InverseEvaluate(value, cultureInfo, _baseParameter.Descriptor.DataTypeDescriptor);
        }

        private IWriteConstraint CreateWriteConstraint(ParameterDescriptor descriptor)
        {
            return new ComputedWriteConstraint(descriptor, this._baseParameter);
        }
        
        private INumericDescriptor BaseDataTypeAsNumeric
        {
            get { return (INumericDescriptor)_baseParameter.Descriptor.DataTypeDescriptor; }
        }

        #endregion
    }

    /// <summary>
    /// Write constraint in computed units that delegates readiness and validity to the base
    /// parameter's own constraint, converting values with the descriptor's expression in both
    /// directions.
    /// </summary>
    internal class ComputedWriteConstraint : IWriteConstraint
    {
        private readonly IBasicParameter _baseParameter;
        private readonly ParameterDescriptor _descriptor;

        /// <summary>
        /// Stores the computed limits on the shared descriptor when the base is writeable, using
        /// the "r" format in invariant culture so the doubles parse back to the same values.
        /// </summary>
        public ComputedWriteConstraint(ParameterDescriptor descriptor, IBasicParameter baseParameter)
        {
            _baseParameter = baseParameter;
            _descriptor = descriptor;

            if(_baseParameter.IsWriteable)
            {
                double min = this.ComputeValue(_baseParameter.Descriptor.Minimum.ConstantValue);
                double max = this.ComputeValue(_baseParameter.Descriptor.Maximum.ConstantValue);
                _descriptor.Minimum = new RangeLimitDescriptor(
                    _baseParameter.Descriptor.Minimum.Inclusive,
                    new TextValue(min.ToString("r", CultureInfo.InvariantCulture)));

                _descriptor.Maximum = new RangeLimitDescriptor(
                    _baseParameter.Descriptor.Maximum.Inclusive,
                    new TextValue(max.ToString("r", CultureInfo.InvariantCulture)));
            }
        }

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion

        #region IWriteConstraint

        /// <summary>
        /// Limits come from the base descriptor's constant limits passed through the expression and
        /// formatted as doubles with numberFormat. With x*10 and base limits 0 and 5 this gives
        /// "Min: 0, Max: 50".
        /// </summary>
        public string ToString(string numberFormat, CultureInfo cultureInfo)
        {
            string toString = "Min: " + this.ComputeValue(_baseParameter.Descriptor.Minimum.ConstantValue, numberFormat, cultureInfo);
            toString += ", Max: " + this.ComputeValue(_baseParameter.Descriptor.Maximum.ConstantValue, numberFormat, cultureInfo);
            return toString;
        }

        /// <summary>
        /// Same limits, formatted by the base data type in invariant culture.
        /// </summary>
        public override string ToString()
        {
            string toString = "Min: " + this.BaseDataTypeDescriptor.FormatValue(this.ComputeValue(_baseParameter.Descriptor.Minimum.ConstantValue), CultureInfo.InvariantCulture);
            toString += ", Max: " + this.BaseDataTypeDescriptor.FormatValue(this.ComputeValue(_baseParameter.Descriptor.Maximum.ConstantValue), CultureInfo.InvariantCulture);
            return toString;
        }

        /// <summary>
        /// Maps the value back to base units and lets the base constraint decide; parse or range
        /// failures give false.
        /// </summary>
        public bool IsValid(TextValue value)
        {
            try
            {
               TextValue computedValue = _descriptor.ExpressionDescriptor.InverseEvaluate(value, value.CultureInfo, _baseParameter.Descriptor.DataTypeDescriptor);
               return _baseParameter.WriteConstraint.IsValid(computedValue);
            }
            catch(FormatException)
            {
                return false;
            }
            catch(ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Readiness and its event belong to the base constraint, so handlers added here are
        /// registered on it.
        /// </summary>
        public bool IsReady()
        {
            return _baseParameter.WriteConstraint.IsReady();
        }

        public event WriteConstraintReadyDelegate WriteConstraintReady
        {
            add { _baseParameter.WriteConstraint.WriteConstraintReady += value; }
            remove { _baseParameter.WriteConstraint.WriteConstraintReady -= value; }
        }

        /// <summary>
        /// Uses the base constraint's current limits, which may differ from the base descriptor's
        /// constant limits used by ToString.
        /// </summary>
        public TextValue Minimum
        {
            get { return new TextValue(this.BaseDataTypeDescriptor.FormatValue(this.ComputeValue(_baseParameter.WriteConstraint.Minimum), CultureInfo.InvariantCulture)); }
        }

        public TextValue Maximum
        {
            get { return new TextValue(this.BaseDataTypeDescriptor.FormatValue(this.ComputeValue(_baseParameter.WriteConstraint.Maximum), CultureInfo.InvariantCulture)); }
        }

        private double ComputeValue(TextValue value)
        {
            return _descriptor.ExpressionDescriptor.Evaluate(value);
        }

        private string ComputeValue(TextValue value, string numberFormat, IFormatProvider provider)
        {
            return this.ComputeValue(value).ToString(numberFormat, provider);
        }

        private INumericDescriptor BaseDataTypeDescriptor
        {
            get { return _baseParameter.Descriptor.DataTypeDescriptor as INumericDescriptor; }
        }

        #endregion
    }
}

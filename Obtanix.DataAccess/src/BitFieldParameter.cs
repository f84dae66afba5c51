/*
 * Exposes a bit field inside a numeric base parameter as a parameter of its own. Reads take the
 * base parameter's text value and pull the field out through the bit-field data type descriptor.
 * Writes merge the new field value into the base's current value and hand the whole value to the
 * base parameter. Session, polling, write state, restrictions and change events are delegated to
 * the base parameter, while name, units, visibility and initial value come from the descriptor.
 * The write constraint is rebuilt after binary or JSON deserialization, and
 * BitFieldWriteConstraint checks values against the descriptor's minimum and maximum.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class BitFieldParameter : IBasicParameter, IBasicOrArrayParameter, IUpdateValue, IParameter, ISerializable
	{
		[JsonProperty( PropertyName = "Descriptor" )]
		private readonly ParameterDescriptor _descriptor;
		[JsonProperty( PropertyName = "BaseParameter" )]
		private INumericParameter _baseParameter;

		/// <summary>
		/// Local value-updated handlers; while it holds any handler, this parameter is subscribed
		/// once to the base parameter's ValueUpdated.
		/// </summary>
		private Action<IUpdateValue> _valueUpdatedDelegate;

		/// <summary>
		/// The descriptor constructor and the deserialization paths replace this default with a
		/// BitFieldWriteConstraint; the JSON constructor leaves it until Deserialized runs.
		/// </summary>
		private IWriteConstraint _writeConstraint = NullWriteConstraint.SINGLETON;

		public BitFieldParameter( ParameterDescriptor descriptor, INumericParameter baseParameter )
		{
			if ( descriptor == null || baseParameter == null )
				throw new ArgumentException();

			_descriptor = descriptor;
			_writeConstraint = new BitFieldWriteConstraint(_descriptor);
			_baseParameter = baseParameter;
		}

		[JsonConstructor]
		public BitFieldParameter()
		{
		}

		/// <summary>
		/// Used by Clone: the descriptor is shared and the base parameter is cloned. If the clone
		/// is not an INumericParameter, the public constructor receives null and throws
		/// ArgumentException.
		/// </summary>
		private BitFieldParameter( BitFieldParameter other )
			: this( other._descriptor, other._baseParameter.Clone() as INumericParameter )
		{
			// Overwrites the constraint built by the chained constructor with the original's
			// constraint object.
			_writeConstraint = other._writeConstraint;
		}

		protected BitFieldParameter( SerializationInfo info, StreamingContext context )
		{
			_writeConstraint = NullWriteConstraint.SINGLETON;
			_descriptor = info.Get<ParameterDescriptor>( "_descriptor" );
			// The streaming context must carry a DocumentSerializationContext, or this cast
			// throws.
			var ctx = (DocumentSerializationContext)context.Context;
			// If the base parameter was not stored as an INumericParameter, the stored value is
			// read as IConvertible and parked in the context, to be converted in
			// BinaryDeserializationFinished.
			if ( !info.TryGet<INumericParameter>( "_baseParameter", out _baseParameter) )
			{
				var baseParameterConverter = info.Get<IConvertible>("_baseParameter");
				ctx.StoreTemporary(baseParameterConverter, this, "baseParameterConverter");
			}

			// Until the finish event fires, the write constraint stays the null constraint.
			if ( ctx != null )
				ctx.DeserializationFinished += BinaryDeserializationFinished;
		}

		/// <summary>
		/// On the JSON path the fields are filled through JsonProperty after the parameterless
		/// constructor, so the constraint can only be built here.
		/// </summary>
		[OnDeserialized]
		public void Deserialized( StreamingContext context )
		{
			if ( context.UsingJsonSerialization() )
				_writeConstraint = new BitFieldWriteConstraint(_descriptor);
		}

		private void BinaryDeserializationFinished( DocumentSerializationContext context )
		{
			// A null result means the base parameter was restored directly in the constructor and
			// needs no conversion.
			var baseParameterConverter = (IConvertible)context.RetrieveTemporary(this, "baseParameterConverter");
			if ( baseParameterConverter != null )
				_baseParameter = (INumericParameter)baseParameterConverter.ToType(typeof(INumericParameter), null);

			_writeConstraint = new BitFieldWriteConstraint(_descriptor);
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// These keys must match the ones read in the deserialization constructor.
			info.AddValue("_descriptor", _descriptor);
			info.AddValue("_baseParameter", _baseParameter);
		}

		public ParameterDescriptor Descriptor
		{
			get { return _descriptor; }
		}

		public IWriteConstraint WriteConstraint
		{
			get { return _writeConstraint; }
		}


		public string WriteConstraintString
		{
			get { return _writeConstraint.ToString(); }
		}

		public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
		{
			return _writeConstraint.ToString(numberFormat, cultureInfo);
		}

		public uint NonVolatileGroupId { get { return _descriptor.NonVolatileGroupId; } }

		#region IBasicParameter implementation

		public string Units
		{
			get { return _descriptor.Units; }
			set { _descriptor.Units = value; }
		}

		/// <summary>
		/// Format and culture are not used; the field is extracted from the base parameter's text
		/// value.
		/// </summary>
		public string ValueAsString( string format, CultureInfo cultureInfo )
		{
			return BitFieldDescriptor.ExtractFieldValue(_baseParameter.TextValue);
		}

		public IBasicParameter Clone()
		{
			return new BitFieldParameter( this );
		}

		public void AbortWriteRequest()
		{
			_baseParameter.AbortWriteRequest();
		}

		/// <summary>
		/// Delegates unchanged, so the write covers the whole base parameter, not just this field.
		/// </summary>
		public void WriteValue( IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished )
		{
			_baseParameter.WriteValue( parameterDocument, writeFinished );
		}

		public void WriteValue( TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null )
		{
			// The other bits of the written value come from the base parameter's currently held
			// value, via InsertIntoBase.
			_baseParameter.WriteValue( InsertIntoBase( value ), writeFinished, writeLock );
		}

		public void WriteValue( TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null )
		{
			_baseParameter.WriteValue( InsertIntoBase( value ), writeFinished, priority, writeLock );
		}

		public void WriteValue2( TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null )
		{
			_baseParameter.WriteValue2(InsertIntoBase(value), writeFinished, priority, writeLock);
		}

		public bool IsValidValue(TextValue inputValue)
		{
			// Checked in two steps: the descriptor checks the format first, then the write
			// constraint checks the range.
			if (!BitFieldDescriptor.IsValidValue(inputValue))
				return false;

			return _writeConstraint.IsValid(inputValue);
		}

		public bool IsValidPartialValue(TextValue inputValue)
		{
			return BitFieldDescriptor.IsValidPartialValue(inputValue);
		}

		public bool IsDerived
		{
			get { return true; }
		}

		public ISession Session
		{
			get
			{
				return _baseParameter.Session;
			}
			set
			{
				_baseParameter.Session = value;
			}
		}

		public void UpdateValue()
		{
			_baseParameter.UpdateValue();
		}

		public void UpdateValue( int priority )
		{
			_baseParameter.UpdateValue( priority );
		}

		public ParameterName Name
		{
			get { return _descriptor.Name; }
		}

		public TextValue TextValue
		{
			get
			{
				// Reading an unvalued parameter throws. HasSameValueAs and
				// IsDifferentFromInitialValue read this property and so throw as well.
				if ( !IsValued )
					throw new InvalidOperationException("Parameter is not valued");
				// The extracted field keeps the culture of the base parameter's text value.
				return new TextValue(BitFieldDescriptor.ExtractFieldValue(_baseParameter.TextValue), _baseParameter.TextValue.CultureInfo);
			}
		}

		public bool IsWriteable { get { return _baseParameter.IsWriteable; } }
		public bool IsWriting { get { return _baseParameter.IsWriting; } }
		public bool IsValued { get { return _baseParameter.IsValued; } }

		public bool HasSameValueAs( IParameter other )
		{
			var otherParam = other as IBasicParameter;
			// Returns false for any parameter that is not an IBasicParameter.
			return otherParam != null && TextValue.Equals( otherParam.TextValue );
		}

		public bool IsComparableTo( IParameter otherParam )
		{
			return otherParam is IBasicParameter;
		}

		public bool IsReadRestricted { get { return _baseParameter.IsReadRestricted; } }
		public bool IsWriteRestricted { get { return _baseParameter.IsWriteRestricted; } }

		public bool IsHidden
		{
			get { return _descriptor.IsHidden; }
		}

		public bool IsDifferentFromInitialValue
		{
			get { return !TextValue.Equals(Descriptor.InitialValue); }
		}

		public event Action<IUpdateValue> ValueUpdated
		{
			add
			{
				// A handler that is already subscribed is ignored, so each handler is called at
				// most once per update.
				if ( _valueUpdatedDelegate != null && Array.IndexOf( _valueUpdatedDelegate.GetInvocationList(), value ) >= 0 )
					return;
				_valueUpdatedDelegate += value;
				// The first subscriber hooks this parameter to the base parameter's updates. A later
				// subscriber alone is called at once if a value is already present.
				if ( _valueUpdatedDelegate.GetInvocationList().Length == 1 && _baseParameter != null )
				{
					_baseParameter.ValueUpdated += BaseParameterValueUpdated;
				}
				else if ( _baseParameter.IsValued )
					value( this );
			}
			remove
			{
				// Removing the last handler unhooks this parameter from the base parameter.
				_valueUpdatedDelegate -= value;
				if ( _valueUpdatedDelegate == null && _baseParameter != null )
				{
					_baseParameter.ValueUpdated -= BaseParameterValueUpdated;
				}
			}
		}

		/// <summary>
		/// Adds the handler without the immediate callback. The first handler hooks the base
		/// parameter, also without its immediate callback.
		/// </summary>
		public void SubscribeValueUpdatedNoImmediateCallback( Action<IUpdateValue> valueUpdated )
		{
			// Handlers that are already subscribed are ignored here as well.
			if ( _valueUpdatedDelegate != null && Array.IndexOf(_valueUpdatedDelegate.GetInvocationList(), valueUpdated) >= 0 )
				return;
			// Only the first handler hooks the base parameter, so later calls add no duplicate
			// base subscription.
			if ( _valueUpdatedDelegate == null && _baseParameter != null )
				_baseParameter.SubscribeValueUpdatedNoImmediateCallback( BaseParameterValueUpdated );
			_valueUpdatedDelegate += valueUpdated;
		}

		public DateTime ValueUpdatedTime
		{
			get { return _baseParameter.ValueUpdatedTime; }
			set { _baseParameter.ValueUpdatedTime = value; }
		}

		public override string ToString()
		{
			return _descriptor.Name.DisplayName;
		}

		/// <summary>
		/// The hash uses only the name, while Equals also compares the descriptor and the base
		/// parameter.
		/// </summary>
		public override int GetHashCode()
		{
			return _descriptor.Name.GetHashCode();
		}

		public override bool Equals( object other )
		{
			var otherParameter = other as BitFieldParameter;
			if ( otherParameter == null )
				return false;

			return _descriptor.Equals(otherParameter._descriptor) && _baseParameter.Equals(otherParameter._baseParameter);
		}

		#endregion

		#region IBasicOrArrayParameter implementation

		public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
		{
			formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
		}

		public void AddToPollingGroup( IParameterPollingGroup pollingGroup, object user )
		{
			_baseParameter.AddToPollingGroup( pollingGroup, user );
		}

		public void RemoveFromPollingGroup( IParameterPollingGroup pollingGroup, object user )
		{
			_baseParameter.RemoveFromPollingGroup( pollingGroup, user );
		}

		/// <summary>
		/// Always returns an empty array, so a bit field never yields regex matches.
		/// </summary>
		public string[] GetMatchingValues( System.Text.RegularExpressions.Regex regex )
		{
			return new string[] { };
		}

		public bool HasChanges { get { return _baseParameter.HasChanges; } }

		public event Action<IParameter> Changed
		{
			add
			{
				// Handlers are attached to the base parameter's own event rather than wrapped by
				// this parameter.
				_baseParameter.Changed += value;
			}
			remove
			{
				_baseParameter.Changed -= value;
			}
		}

		#endregion

		private TextValue InsertIntoBase( TextValue fieldValue )
		{
			// Reads the base value as an invariant-culture string, so the field is inserted into a
			// culture-neutral number.
			var baseValue = new TextValue(_baseParameter.ValueAsString(null, CultureInfo.InvariantCulture));
			return BitFieldDescriptor.InsertFieldValue(fieldValue, baseValue);
		}

		private IBitFieldDataTypeDescriptor BitFieldDescriptor
		{
			get { return (IBitFieldDataTypeDescriptor)_descriptor.DataTypeDescriptor; }
		}

		private void SignalValueUpdated()
		{
			// Handlers receive this bit-field parameter, not the base parameter. Nothing fires
			// while there is no base parameter or no handler.
			if ( _baseParameter != null )
			{
				if ( _valueUpdatedDelegate != null )
					_valueUpdatedDelegate( this );
			}
		}

		private void BaseParameterValueUpdated( IUpdateValue baseParameter )
		{
			SignalValueUpdated();
		}

		private INumericDescriptor BaseDataTypeDescriptor
		{
			get { return _baseParameter.Descriptor.DataTypeDescriptor as INumericDescriptor; }
		}
	}

	/// <summary>
	/// A range constraint built from the descriptor's bounds. It is ready at once and never raises
	/// WriteConstraintReady.
	/// </summary>
	public class BitFieldWriteConstraint : IWriteConstraint
	{
		private ParameterDescriptor _descriptor;
		public BitFieldWriteConstraint( ParameterDescriptor descriptor )
		{
			_descriptor = descriptor;
		}

		public void Dispose() { }

		public TextValue Minimum
		{
			get
			{
				return _descriptor.Minimum.ConstantValue;
			}
		}

		public TextValue Maximum
		{
			get
			{
				return _descriptor.Maximum.ConstantValue;
			}
		}

		public string ToString( string numberFormat, CultureInfo cultureInfo )
		{
			// The format and culture arguments are ignored.
			return ToString();
		}

		public override string ToString()
		{
			// An exclusive bound gets a prefix: for example, exclusive minimum 0 and exclusive
			// maximum 15 give "Min: > 0, Max: < 15".
			return "Min: " + (_descriptor.Minimum.Inclusive ? string.Empty : "> ") + _descriptor.Minimum.ConstantValue +
				   ", Max: " + (_descriptor.Maximum.Inclusive ? string.Empty : "< ") + _descriptor.Maximum.ConstantValue;
		}

		public bool IsValid(TextValue value)
		{
			// The range check is left to the bit-field descriptor, which receives the bound
			// objects, including their Inclusive flags.
			return ((IBitFieldDataTypeDescriptor)_descriptor.DataTypeDescriptor).IsValidValue(value, _descriptor.Minimum, _descriptor.Maximum);
		}

		public bool IsReady()
		{
			return true;
		}

		public event WriteConstraintReadyDelegate WriteConstraintReady
		{
			// The accessors are empty because IsReady always returns true.
			add { }
			remove { }
		}
	}
}

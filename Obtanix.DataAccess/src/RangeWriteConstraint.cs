/*
 * Checks a TextValue against a lower and an upper limit, each of which is either a constant from
 * the descriptor or the current value of another parameter in the parameter document. Each bound
 * can be inclusive or exclusive, and values are compared through the data type's format
 * descriptor. A parameter-based limit is resolved the first time IsReady asks for it: it
 * subscribes to that parameter and requests its value. The first update then runs
 * LimitValueUpdated, which, once both limits are ready, calls every registered
 * WriteConstraintReady listener. Dispose unsubscribes from any parameter limits.
 */
using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
	public class RangeWriteConstraint : IWriteConstraint
	{
		/// <summary>
		/// Common view of one limit, so IsValid and ToString treat constant and parameter limits
		/// the same way.
		/// </summary>
		private interface ILimitValue : IFormattable
		{
			bool IsReady { get; }
			TextValue TextValue { get; }
		}

		/// <summary>
		/// A limit fixed in the descriptor; it is ready from construction and formats itself
		/// through the data type's descriptor.
		/// </summary>
		private class ConstantLimitValue : ILimitValue
		{
			private readonly TextValue _limitValue;
			private readonly IFormatDescriptor _dataTypeDescrptr;

			public ConstantLimitValue(TextValue limitValue, IFormatDescriptor dataTypeDescrptr)
			{
				_limitValue = limitValue;
				_dataTypeDescrptr = dataTypeDescrptr;
			}

			public string ToString(string format, IFormatProvider formatProvider)
			{
				return _dataTypeDescrptr.Format(_limitValue, format, formatProvider);
			}

			public bool IsReady
			{
				get { return true; }
			}

			public TextValue TextValue
			{
				get { return _limitValue; }
			}

			public override string ToString()
			{
				return _limitValue.AsString();
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}

		/// <summary>
		/// A limit whose value is read from another parameter, looked up by name in the parameter
		/// document only when IsReady is first called.
		/// </summary>
		private class ParameterValueLimitValue : ILimitValue
		{
			private IBasicParameter _parameter;
			private ParameterName _paramName;
			private WriteConstraintReadyDelegate _readyListener;
			private IParameterDocument _paramNamespace;

			public ParameterValueLimitValue(ParameterName paramName, IParameterDocument paramDocument, WriteConstraintReadyDelegate listener)
			{
				_paramNamespace = paramDocument;
				_paramName = paramName;
				_readyListener = listener;
			}

			public void Dispose()
			{
				if (_parameter != null)
				{
					_parameter.ValueUpdated -= ValueUpdated;
				}
			}

			/// <summary>
			/// Only valid after IsReady has found the parameter; until then _parameter is null and
			/// this getter throws.
			/// </summary>
			public TextValue TextValue
			{
				get { return _parameter.TextValue; }
			}

			public string ToString(string format, IFormatProvider formatProvider)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			/// <summary>
			/// Trace: on the first call the parameter is looked up. If it is absent, this returns
			/// false and the lookup is retried on the next call. If it is found, this subscribes,
			/// requests a value and still returns false, even when a value is already present.
			/// Later calls report the parameter's IsValued.
			/// </summary>
			public bool IsReady
			{
				get
				{
					if (_parameter == null)
					{
						_parameter = _paramNamespace.Parameter(_paramName);

						if (_parameter == null)
						{
							return false;
						}

						_parameter.ValueUpdated += ValueUpdated;
						_parameter.UpdateValue();
						return false;
					}

					return _parameter.IsValued;
				}
			}

			/// <summary>
			/// The listener fires at most once, because it is cleared after the first update; later
			/// value changes do not signal again.
			/// </summary>
			private void ValueUpdated(IUpdateValue parameter)
			{
				if (_readyListener != null)
				{
					_readyListener();
					_readyListener = null;
				}
			}
		}

		/// <summary>
		/// The two descriptors supply the Inclusive flags and where each limit comes from; the
		/// limit values below are built from them in the constructor.
		/// </summary>
		private readonly RangeLimitDescriptor _minimum;
		private readonly RangeLimitDescriptor _maximum;
		private readonly ILimitValue _minimumValue;
		private readonly ILimitValue _maximumValue;
		private readonly IFormatDescriptor _dataTypeDescrptr;

		/// <summary>
		/// Takes both limits and the data type from one parameter descriptor; the cast requires
		/// that data type descriptor to implement IFormatDescriptor.
		/// </summary>
		public RangeWriteConstraint(ParameterDescriptor paramDescriptor, IParameterDocument paramDocument)
			: this(paramDescriptor.Minimum, paramDescriptor.Maximum, (IFormatDescriptor)paramDescriptor.DataTypeDescriptor, paramDocument)
		{
		}

		public RangeWriteConstraint(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, IFormatDescriptor dataTypeDescriptor, IParameterDocument paramDocument)
		{
			// Both limit descriptors are required; a range with one side missing is rejected.
			if (minimum == null || maximum == null)
			{
				throw new ArgumentException();
			}

			_minimum = minimum;
			_maximum = maximum;
			_dataTypeDescrptr = dataTypeDescriptor;

			// A non-null ConstantValue selects a constant limit; otherwise the descriptor's
			// ParameterName is used to follow another parameter.
			if (_minimum.ConstantValue != null)
			{
				_minimumValue = new ConstantLimitValue(_minimum.ConstantValue, _dataTypeDescrptr);
			}
			else
			{
				_minimumValue = new ParameterValueLimitValue(_minimum.ParameterName, paramDocument, LimitValueUpdated);
			}

			if (_maximum.ConstantValue != null)
			{
				_maximumValue = new ConstantLimitValue(_maximum.ConstantValue, _dataTypeDescrptr);
			}
			else
			{
				_maximumValue = new ParameterValueLimitValue(_maximum.ParameterName, paramDocument, LimitValueUpdated);
			}
		}

		public void Dispose()
		{
			// A limit taken from a parameter stops listening to it.
			(_minimumValue as ParameterValueLimitValue)?.Dispose();
			(_maximumValue as ParameterValueLimitValue)?.Dispose();
		}

		public TextValue Minimum
		{
			get { return _minimumValue.TextValue; }
		}

		public TextValue Maximum
		{
			get { return _maximumValue.TextValue; }
		}

		/// <summary>
		/// An exclusive bound gets a "&gt; " or "&lt; " prefix: an exclusive minimum of 0 and an
		/// inclusive maximum of 10 give "Min: &gt; 0, Max: 10".
		/// </summary>
		public string ToString(string numberFormat, CultureInfo cultureInfo)
		{
			return "Min: " + (_minimum.Inclusive ? string.Empty : "> ") + _minimumValue.ToString(numberFormat, cultureInfo) +
				   ", Max: " + (_maximum.Inclusive ? string.Empty : "< ") + _maximumValue.ToString(numberFormat, cultureInfo);
		}

		public override string ToString()
		{
			return "Min: " + (_minimum.Inclusive ? string.Empty : "> ") + _minimumValue.ToString() +
				   ", Max: " + (_maximum.Inclusive ? string.Empty : "< ") + _maximumValue.ToString();
		}

		/// <summary>
		/// Example with inclusive minimum 0 and exclusive maximum 10: 0 passes, because Compare
		/// returns 0 and 0 is not below 0; 10 fails, because Compare returns 0 and 0 is not below 0
		/// for the exclusive maximum. Any exception from the comparison or from reading a limit
		/// makes the value invalid.
		/// </summary>
		public bool IsValid(TextValue value)
		{
			try
			{
				if (_minimumValue == null || _maximumValue == null)
				{
					return true;
				}

				if (_minimum.Inclusive)
				{
					if (_dataTypeDescrptr.Compare(value, _minimumValue.TextValue) < 0)
					{
						return false;
					}
				}
				else
				{
					if (_dataTypeDescrptr.Compare(value, _minimumValue.TextValue) <= 0)
					{
						return false;
					}
				}

				if (_maximum.Inclusive)
				{
					if (_dataTypeDescrptr.Compare(value, _maximumValue.TextValue) > 0)
					{
						return false;
					}
				}
				else
				{
					if (_dataTypeDescrptr.Compare(value, _maximumValue.TextValue) >= 0)
					{
						return false;
					}
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool IsReady()
		{
			// && short-circuits, so the maximum's parameter is not looked up or subscribed until
			// the minimum reports ready.
			return _minimumValue.IsReady && _maximumValue.IsReady;
		}

		/// <summary>
		/// A listener returns true when it has handled readiness and can be dropped; a listener
		/// that returns false stays registered for later signals.
		/// </summary>
		private readonly System.Collections.Generic.List<WriteConstraintReadyDelegate> _writeConstraintReadyListeners = new System.Collections.Generic.List<WriteConstraintReadyDelegate>();
		public event WriteConstraintReadyDelegate WriteConstraintReady
		{
			// A listener added after both limits are ready is called at once and removed if it
			// returns true, so late subscribers are not left waiting for an update that already
			// happened.
			add 
			{
				_writeConstraintReadyListeners.Add(value);
				
				if (IsReady() && value())
				{
					_writeConstraintReadyListeners.Remove(value);
				}
			}
			remove
			{
				_writeConstraintReadyListeners.Remove(value);
			}
		}

		/// <summary>
		/// Walks the list by index rather than with foreach, because RemoveAt shifts later items
		/// down; the index only advances past listeners that stay.
		/// </summary>
		private void SignalWriteConstraintReady()
		{
			int index = 0;
			while (index < _writeConstraintReadyListeners.Count)
			{
				if (_writeConstraintReadyListeners[index]())
				{
					_writeConstraintReadyListeners.RemoveAt(index);
				}
				else
				{
					index++;
				}
			}
		}

		/// <summary>
		/// Passed to both parameter limits as their one-shot callback; listeners are signalled only
		/// when the update leaves both limits ready.
		/// </summary>
		private bool LimitValueUpdated()
		{
			if (IsReady())
			{
				SignalWriteConstraintReady();
			}

			return true;
		}
	}
}

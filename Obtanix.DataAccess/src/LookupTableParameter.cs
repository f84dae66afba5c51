/*
 * Presents a lookup table, made of one output array plus its index arrays, as a single parameter.
 * The state lives in a LookupTableValue that keeps the output array first and the index arrays
 * after it. Most members read or forward to those arrays and fold the results into one answer,
 * such as the latest update time or whether any array has changes. Change notifications from all
 * arrays are relayed as one Changed event that carries this table. Writing, polling and several
 * access flags are not supported and throw.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// Serialized two ways: the ISerializable pair below uses the keys "_value" and "Descriptor",
	/// while JSON reads and writes only the two fields tagged JsonProperty at the end of the class.
	/// </summary>
	[Serializable, JsonObject(MemberSerialization.OptIn)]
	public class LookupTableParameter : ISerializable, IParameter
	{
		public LookupTableParameter(LookupTableDescriptor descriptor, IArrayParameter outputArray, IArrayParameter[] indexArrayParameters)
		{
			_descriptor = descriptor;
			// The output array goes into slot 0 of the value, and the index arrays follow in the
			// order given.
			_value = new LookupTableValue(outputArray, indexArrayParameters);
		}

		/// <summary>
		/// Leaves both fields null until JSON or the setters fill them. Until then, members that
		/// read _value or _descriptor throw NullReferenceException, and IsValued reports false.
		/// </summary>
		[JsonConstructor]
		public LookupTableParameter()
		{
		}

		/// <summary>
		/// These keys must stay identical to the ones written in GetObjectData.
		/// </summary>
		protected LookupTableParameter(SerializationInfo info, StreamingContext context)
		{
			_value = (LookupTableValue)info.GetValue("_value", typeof(LookupTableValue));
			this.Descriptor = (LookupTableDescriptor)info.GetValue("Descriptor", typeof(LookupTableDescriptor));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_value", this._value);
			info.AddValue("Descriptor", this.Descriptor);
		}

		public ParameterName Name
		{
			get { return _value.OutputArray.Name; }
		}

		public LookupTableDescriptor Descriptor
		{
			get { return _descriptor; }
			set { _descriptor = value; }
		}

		public IArrayParameter OutputArray
		{
			get { return _value.OutputArray; }
		}

		public IArrayParameter[] IndexArrays
		{
			get { return _value.IndexArrays; }
		}

		public override string ToString()
		{
			return _value.OutputArray.ToString();
		}

		public LookupTableValue Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public bool IsValued
		{
			get { return _value != null; }
		}

		public bool HasSameValueAs(IParameter other)
		{
			LookupTableParameter lutParameter = other as LookupTableParameter;
			// The static object.Equals returns true when both values are null. Otherwise it defers
			// to LookupTableValue.Equals, which compares the arrays position by position.
			return lutParameter != null && Equals(this.Value, lutParameter.Value);
		}

		public bool IsComparableTo(IParameter otherParam)
		{
			// A table is comparable only to another table with the same number of index arrays,
			// where each pair of index arrays matched by position is comparable. The output arrays
			// are not checked.
			if ((otherParam as LookupTableParameter == null) ||
				(!IndexArrays.Length.Equals(((LookupTableParameter)otherParam).IndexArrays.Length)))
			{
				return false;
			}

			for (int n = 0; n < this.Descriptor.IndexArrayDescriptors.Length; n++)
			{
				if (!this.IndexArrays[n].IsComparableTo(((LookupTableParameter)otherParam).IndexArrays[n]))
				{
					return false;
				}
			}

			return true;
		}

		public bool IsWriteable
		{
			get { throw new NotSupportedException(); }
		}

		public bool IsWriting
		{
			get { throw new NotSupportedException(); }
		}

		public void AbortWriteRequest()
		{
			foreach (IArrayParameter arrayParameter in _value.Arrays)
			{
				arrayParameter.AbortWriteRequest();
			}
		}

		public bool IsHidden
		{
			get { return _descriptor.IsHidden; }
		}

		public bool IsReadRestricted
		{
			get { throw new NotSupportedException(); }
		}

		public bool IsWriteRestricted
		{
			get { throw new NotSupportedException(); }
		}

		public ParameterName[] InputParameterNames
		{
			get
			{
				if (this._descriptor != null)
				{
					return this._descriptor.InputParameterNames;
				}

				return new ParameterName[2];
			}
		}

		public bool IsDifferentFromInitialValue
		{
			get
			{
				return IndexArrays.Where(array => array.IsDifferentFromInitialValue).Count() > 0 ||
					OutputArray.IsDifferentFromInitialValue;
			}
		}

		public void Export(IExportFormatter formatter, string numberFormat, System.Globalization.CultureInfo cultureInfo)
		{
			_value.Export(formatter, numberFormat, cultureInfo);
		}

		public DateTime ValueUpdatedTime
		{
			get
			{
				// Starts from the output array and keeps the latest time across all arrays; for
				// example, output at T1 and an index array at a later T2 yields T2.
				DateTime latestDateTime = _value.OutputArray.ValueUpdatedTime;
				foreach (IArrayParameter parameter in _value.IndexArrays)
				{
					if (latestDateTime < parameter.ValueUpdatedTime) { latestDateTime = parameter.ValueUpdatedTime; }
				}

				return latestDateTime;
			}
			set
			{
				// Stamps the same time on every array, so the getter then returns exactly that
				// time.
				_value.OutputArray.ValueUpdatedTime = value;
				foreach (IArrayParameter parameter in _value.IndexArrays)
				{
					parameter.ValueUpdatedTime = value;
				}
			}
		}

		public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
		{
			throw new InvalidOperationException("Cannot add LookupTableParameter to a polling group");
		}

		public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
		{
			throw new InvalidOperationException("Cannot remove LookupTableParameter to a polling group");
		}

		public string[] GetMatchingValues(Regex regex)
		{
			return new string[] { };
		}

		public bool HasChanges
		{
			get
			{
				bool hasChanges = _value.OutputArray.HasChanges;
				foreach (IArrayParameter array in _value.IndexArrays)
				{
					// The non-short-circuit | reads every array's HasChanges even after one of
					// them has reported true.
					hasChanges = hasChanges | array.HasChanges;
				}

				return hasChanges;
			}
		}

		/// <summary>
		/// Handlers receive this table rather than the array that changed. SignalChanged is
		/// subscribed to every array once, and unsubscribed when the last handler is removed.
		/// </summary>
		public event Action<IParameter> Changed
		{
			add
			{
				this._changed += value;
				// Removing before adding keeps at most one subscription per array when several
				// handlers are added, because -= on a handler that is absent does nothing.
				this.OutputArray.Changed -= this.SignalChanged;
				this.OutputArray.Changed += this.SignalChanged;
				foreach (IArrayParameter index in this.IndexArrays)
				{
					index.Changed -= this.SignalChanged;
					index.Changed += this.SignalChanged;
				}
			}
			remove
			{
				this._changed -= value;
				// Other handlers remain, so the array subscriptions are kept.
				if (this._changed != null)
				{
					return;
				}
				this.OutputArray.Changed -= this.SignalChanged;
				foreach (IArrayParameter index in this.IndexArrays)
				{
					index.Changed -= this.SignalChanged;
				}
			}
		}

		private void SignalChanged(IParameter parameter)
		{
			if (this._changed != null)
			{
				this._changed(this);
			}
		}

		public void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished)
		{
			throw new NotSupportedException();
		}

		public event Action<IUpdateValue> ValueUpdated
		{
			add
			{
				// Handlers are attached directly to each array, so they receive that array's own
				// update rather than this table.
				foreach (IArrayParameter arrayParameter in _value.Arrays)
				{
					arrayParameter.ValueUpdated += value;
				}
			}
			remove
			{
				foreach (IArrayParameter arrayParameter in _value.Arrays)
				{
					arrayParameter.ValueUpdated -= value;
				}
			}
		}

		public bool IsCompatibleWith(LookupTableParameter other)
		{
			// The check runs one way only. Every input name and index array name of other must
			// appear in this table, but this table may have extra ones. For example, this with
			// inputs {A, B} and other with {A} gives true; the reverse gives false.
			if (!other.OutputArray.Name.Equals(this.OutputArray.Name))
			{
				return false;
			}

			foreach (var oIn in other.InputParameterNames)
			{
				bool found = false;
				foreach (var thisIn in this.InputParameterNames)
				{
					if (thisIn.Equals(oIn))
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					return false;
				}
			}

			foreach (var oia in other.IndexArrays)
			{
				bool found = false;
				foreach (var thisIa in this.IndexArrays)
				{
					if (thisIa.Name.Equals(oia.Name))
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The JSON names are "Value" and "Descriptor", which differ from the ISerializable key
		/// "_value".
		/// </summary>
		[JsonProperty(PropertyName = "Value")] private LookupTableValue _value;
		[JsonProperty(PropertyName = "Descriptor")] private LookupTableDescriptor _descriptor;
		/// <summary>
		/// Backing delegate for Changed. It becomes null when the last handler is removed, and that
		/// is when the array subscriptions are dropped.
		/// </summary>
		private Action<IParameter> _changed;
	}
}

/*
 * Holds the arrays of one lookup table in a single array, output first and index arrays after.
 * Views, export calls and value comparisons are all built from that layout. Equality pairs the
 * arrays by position, and the hash is computed to agree with it.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
	[Serializable, JsonObject(MemberSerialization.OptIn)]
	public class LookupTableValue : ISerializable
	{
		/// <summary>
		/// Takes the array as given, so the caller must already have placed the output array at
		/// index 0.
		/// </summary>
		public LookupTableValue(IArrayParameter[] arrays)
		{
			_arrays = arrays;
		}

		public LookupTableValue(IArrayParameter outputArray, IArrayParameter[] indexArrayParameters)
		{
			// For example, output O with indexes [I1, I2] gives [O, I1, I2].
			_arrays = new IArrayParameter[1 + indexArrayParameters.Length];
			_arrays[0] = outputArray;
			for (int n = 0; n < indexArrayParameters.Length; ++n)
			{
				_arrays[n + 1] = indexArrayParameters[n];
			}
		}

		[JsonConstructor]
		public LookupTableValue()
		{
		}

		protected LookupTableValue(SerializationInfo info, StreamingContext context)
		{
			_arrays = (IArrayParameter[])info.GetValue("_arrays", typeof(IArrayParameter[]));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_arrays", this._arrays);
		}

		public IArrayParameter[] Arrays
		{
			get { return _arrays; }
		}

		public IArrayParameter OutputArray
		{
			get { return _arrays[0]; }
		}

		public IArrayParameter[] IndexArrays
		{
			get
			{
				// Builds a new array on every call, so changes to the returned array never reach
				// this value.
				IArrayParameter[] indexArrays = new IArrayParameter[_arrays.Length - 1];
				for (int n = 1; n < _arrays.Length; ++n)
				{
					indexArrays[n - 1] = _arrays[n];
				}

				return indexArrays;
			}
		}

		/// <summary>
		/// Searches output and index arrays alike and returns the first array with a matching name,
		/// or null if none matches.
		/// </summary>
		public IArrayParameter GetArray(ParameterName arrayName)
		{
			foreach (IArrayParameter parameter in _arrays)
			{
				if (parameter.Name.Equals(arrayName))
				{
					return parameter;
				}
			}

			return null;
		}

		public void Export(IExportFormatter formatter, String numberFormat, CultureInfo cultureInfo)
		{
			// Only tables with two or three arrays are rendered; any other count writes nothing.
			// Index arrays are passed before the output array, so [O, I1] renders I1 as the axis
			// and O as the values.
			if (this._arrays.Length == 2)
			{
				formatter.RenderLookupTable2DParameter(_arrays[1].Name, _arrays[1].FormattedValues(numberFormat, cultureInfo), _arrays[1].Units,
					_arrays[0].Name, _arrays[0].FormattedValues(numberFormat, cultureInfo), _arrays[0].Units);
			}
			else if (this._arrays.Length == 3)
			{
				formatter.RenderLookupTable3DParameter(_arrays[1].Name, _arrays[1].FormattedValues(numberFormat, cultureInfo), _arrays[1].Units,
					_arrays[2].Name, _arrays[2].FormattedValues(numberFormat, cultureInfo), _arrays[2].Units,
					_arrays[0].Name, _arrays[0].FormattedValues(numberFormat, cultureInfo), _arrays[0].Units);
			}
		}

		/// <summary>
		/// Sizes are matched by position, so the same arrays in a different order can compare as
		/// unequal.
		/// </summary>
		public bool SizeEquals(LookupTableValue otherValue)
		{
			if (this._arrays.Length != otherValue._arrays.Length) { return false; }

			for (int n = 0; n < this._arrays.Length; ++n)
			{
				if (this._arrays[n].Size != otherValue._arrays[n].Size) { return false; }
			}

			return true;
		}

		public override bool Equals(object obj)
		{
			LookupTableValue lutValue = obj as LookupTableValue;
			// The array counts must match before the arrays are paired by position.
			if (lutValue == null || this._arrays.Length != lutValue._arrays.Length)
			{
				return false;
			}

			for (int n = 0; n < this._arrays.Length; ++n)
			{
				if (!this._arrays[n].HasSameValueAs(lutValue._arrays[n]))
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			// Equal tables hold equal values, so the hash is taken from the values that Equals
			// compares.
			return this._arrays.Aggregate(17, (hash, array) => hash * 31 + (array.IsValued ? array.TextValue.GetHashCode() : 0));
		}
		[JsonProperty(PropertyName = "Arrays")] private IArrayParameter[] _arrays;
	}
}

/*
 * Write constraint for string parameters that hands validation and its text form to the string
 * descriptor. It is always ready, so ready listeners are never needed, and it has no numeric
 * range, so Minimum and Maximum throw.
 */
using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
	public class StringWriteConstraint : IWriteConstraint
	{
		private readonly StringDescriptor _stringDescriptor;

		public StringWriteConstraint(StringDescriptor stringDescriptor)
		{
			_stringDescriptor = stringDescriptor;
		}

		public void Dispose()
		{

		}

		/// <summary>
		/// Format and culture are ignored; the text comes from the descriptor alone.
		/// </summary>
		public string ToString(string format, CultureInfo cultureInfo)
		{
			return ToString();
		}

		public override string ToString()
		{
			return _stringDescriptor.WriteConstraintAsString();
		}

		public bool IsValid(TextValue value)
		{
			// The value is converted to a string first and then checked by the descriptor.
			return _stringDescriptor.IsValid(value.AsString());
		}

		public bool IsReady()
		{
			return true;
		}

		// This class doesn't use the WriteConstraintReady delegate, but since it
		// has to satisfy the WriteConstraint interface, add a dummy delegate.
		public event WriteConstraintReadyDelegate WriteConstraintReady
		{
			add { }
			remove { }
		}

		/// <summary>
		/// Callers must not ask a string constraint for range limits; both getters throw.
		/// </summary>
		public TextValue Minimum
		{
			get { throw new NotImplementedException("Minimum not valid for a string."); }
		}

		public TextValue Maximum
		{
			get { throw new NotImplementedException("Maximum not valid for a string."); }
		}
	}
}

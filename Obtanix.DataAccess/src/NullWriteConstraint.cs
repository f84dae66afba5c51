/*
 * A write constraint that never restricts anything: every value is valid, it is always ready, and
 * its text and limits are empty.
 */
using System;
using System.Globalization;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
	public class NullWriteConstraint : IWriteConstraint
	{
		public static NullWriteConstraint SINGLETON = new NullWriteConstraint();

		public NullWriteConstraint()
		{
		}

		public void Dispose()
		{
		}

		public string ToString(string numberFormat, CultureInfo cultureInfo)
		{
			return String.Empty;
		}

		public override string ToString()
		{
			return String.Empty;
		}

		public bool IsValid(TextValue value)
		{
			return true;
		}

		public bool IsReady()
		{
			return true;
		}

		public event WriteConstraintReadyDelegate WriteConstraintReady
		{
			// Handlers are dropped, so nothing ever raises this event.
			add { }
			remove { }
		}

		public TextValue Minimum
		{
			// Each read creates a new empty TextValue.
			get { return new TextValue(String.Empty); }
		}

		public TextValue Maximum
		{
			get { return new TextValue(String.Empty); }
		}
	}
}

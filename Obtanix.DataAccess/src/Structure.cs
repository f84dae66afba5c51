/*
 * Wraps a structure's field values; the array is stored and returned as given, not copied.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
	public class Structure : IStructure
	{
		private TextValue[] _value;

		public Structure(TextValue[] value)
		{
			_value = value;
		}

		public TextValue[] Value
		{
			get { return _value; }
		}
	}
}

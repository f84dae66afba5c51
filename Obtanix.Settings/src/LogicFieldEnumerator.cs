/*
 * Names the fields of a logic manager value, and each member's ordinal is cast to uint to serve as
 * the field index.
 */
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
	public enum LogicFieldEnumerator
	{
		Logic_En,
		Logic_Latch,
		Logic_Inv1,
		Logic_Inv2,
		Logic_Timer,
		Logic_Out_Pre,
		Logic_Out,
		Logic_unused_field,

		/// <summary>
		/// The sixteen lookup-table fields follow the eight control fields, so LogicFieldLut_0 is
		/// index 8 and LogicFieldLut_15 is index 23.
		/// </summary>
		LogicFieldLut_0,
		LogicFieldLut_1,
		LogicFieldLut_2,
		LogicFieldLut_3,
		LogicFieldLut_4,
		LogicFieldLut_5,
		LogicFieldLut_6,
		LogicFieldLut_7,
		LogicFieldLut_8,
		LogicFieldLut_9,
		LogicFieldLut_10,
		LogicFieldLut_11,
		LogicFieldLut_12,
		LogicFieldLut_13,
		LogicFieldLut_14,
		LogicFieldLut_15
	};
}

/*
 * Completes a save at once by calling saveFinishedDelegate synchronously. It ignores the other
 * arguments and returns null instead of an operation handle.
 */
using System;

namespace Obtanix.DataAccess
{
	public class NullSaveValuesOperation
	{
		public static IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds,
			Action saveFinishedDelegate, SaveFailedDelegate saveFailedDelegate, ISession session)
		{
			saveFinishedDelegate();
			return null;
		}
	}
}

/*
 * Stands in for a parameter document when no device is connected. Every lookup returns null, every
 * flag reports false, and Changed is never raised. Callers still have to handle the null results.
 * LockIO quietly does nothing, while SaveValues and CancelSave throw NotSupportedException.
 */
using System;
using SID = Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using System.Text.RegularExpressions;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// This class implements the Null Pattern.  This class allows for a case when 
	/// a connection to a sid device does not exist. So instead of checking for the
	/// existence of the object and supporting multiple flows, this class is used so 
	/// everything is consistent with the exception of the returned data.
	/// </summary>
	public class NullParameterDocument : ISearchableParameterDocument
	{
		#region ISearchableParameterDocument Members

		public string[] SearchValue(Regex regex, SID.ParameterName parameterName)
		{
			return new string[] { };
		}

		#endregion

		#region IParameterDocument Members

		public IBasicParameter Parameter(SID.ParameterName paramName)
		{
			return null;
		}

		public IBasicParameter Parameter(SID.ParameterDescriptor pd)
		{
			return null;
		}

		public IBasicParameter FunctionParameter(SID.ParameterName functionName, SID.ParameterName paramName)
		{
			return null;
		}

		public IBasicParameter FunctionParameter(SID.IFunctionDescriptor functionDescriptor, SID.ParameterName paramName)
		{
			return null;
		}

		public BitFieldParameter GetBitFieldParameter(SID.ParameterDescriptor bitDescriptor, SID.ParameterDescriptor bitVectorDescriptor)
		{
			return null;
		}

		public SID.IFunctionDescriptor FunctionDescriptor(SID.ParameterName functionName)
		{
			return null;
		}

		public LookupTableParameter GetTableParameter(SID.ParameterName tableName)
		{
			return null;
		}

		public IArrayParameter GetArrayParameter(SID.ParameterName arrayName)
		{
			return null;
		}

		public bool HasChanged
		{
			get { return false; }
		}

		public bool SupportsLockIO
		{
			get { return false; }
		}

		/// <summary>
		/// Reports false to match SaveValues below, which throws instead of saving.
		/// </summary>
		public bool SupportsSaveValues
		{
			get { return false; }
		}

		/// <summary>
		/// None of the callbacks is invoked, so a caller waiting for lockIOCompleted or
		/// lockIOFailed gets no reply.
		/// </summary>
		public void LockIO(Action lockIOCompleted, Action<String> lockIOFailed, Action<String, String, Action> promptToEnableLockIO, Action<String, Action> confirmLockIO, Action<String> lockIODisabled)
		{
		}

		public void SaveValues(Action saveFinished, Action<String> saveFailed, Action<String, String, Action> promptToEnableSaveValues, Action<String, Action> confirmSaveValues, Action<String> saveDisabled)
		{
			throw new NotSupportedException();
		}

		public void CancelSave()
		{
			throw new NotSupportedException();
		}


		public ISidDocument SidDocument
		{
			get { return null; }
		}

		public ISession Session
		{
			get { return null; }
			// The setter discards the assigned value, so Session stays null.
			set { }
		}

		public bool IsCompatibleWithSession(ISession session)
		{
			// Rejects every session, including null.
			return false;
		}

		public IEventStatusParameter GetEventStatusParameter(SID.ParameterName name)
		{
			return null;
		}

		public ILogicManagerParameter GetLogicManagerParameter(SID.ParameterName name)
		{
			return null;
		}

		public StructureParameter GetStructureParameter(SID.ParameterName name)
		{
			return null;
		}

		/// <summary>
		/// Declared only to satisfy the interface; nothing in this class raises it.
		/// </summary>
		public event ChangeStatusEventHandler Changed;

		public IDeviceSettings GetSettingsForRead()
		{
			return null;
		}

		public IDeviceSettings GetSettingsForWrite()
		{
			return null;
		}

		public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap
		{
			get { return null; }
			// Like Session, the setter discards the value.
			set { }
		}

		public bool IsAssociatedWithDevice(DeviceName deviceName)
		{
			return false;
		}

		public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<String> writeFailed)
		{
			// Returns no writer, so a caller must check for null before starting a write.
			return null;
		}


		public ParameterWriteScheduler ParameterWriteScheduler
		{
			get { return null; }
		}

		#endregion

		public string LockIOConfirmationMessage
		{
			get { return null; }
		}

		/// <summary>
		/// Holds no resources, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
    }
}

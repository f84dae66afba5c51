/*
 * Runs a conversion of a settings file to a target SID document on a background thread and gives
 * subclasses helpers to read the source settings and fill the target. Convert captures the
 * caller's synchronization context, builds the target SettingsFile from the source, stores the two
 * callbacks and starts a thread on the abstract RunConversion. The subclass ends by calling
 * FinishSettingsConversion or SignalConversionFailed, which post the outcome back to the captured
 * context. EditSettings also hops to that context to open the editor, and it blocks the conversion
 * thread until the editor calls back. TargetSettings and UserMessages are null until Convert has
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
	public abstract class SettingsConversion
	{
		private ISettingsEditor _settingsEditor;
		private readonly ISidDocument _targetSidDocument;
		private readonly SettingsFile _sourceSettings;
		/// <summary>
		/// Rebuilt from the source by each Convert call; every write the conversion makes lands
		/// here.
		/// </summary>
		private SettingsFile _targetSettings;
		private Thread _conversionThread;
		private IUserMessages _userMessages;
		private Action<SettingsFile> _conversionFinished;
		private Action<string> _conversionFailed;
		/// <summary>
		/// Null until Convert runs, so EditSettings and the two outcome methods must not be called
		/// before it.
		/// </summary>
		private SynchronizationContext _synchronizationContext;

        public abstract bool CanConvert
		{
			get;
		}

		protected abstract void RunConversion();

		protected SettingsConversion(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor)
		{
			this._targetSidDocument = targetSidDocument;
			this._sourceSettings = originalSettings;
			this._settingsEditor = settingsEditor;
		}

		public virtual void Dispose()
		{
			if (this._conversionThread != null)
			{
				// A thread cannot be aborted: the conversion runs on in the background and reports
				// to no one.
				this.ClearListeners();
				this._conversionThread = null;
			}
		}

		protected ISidDocument TargetSidDocument
		{
			get
			{
				return this._targetSidDocument;
			}
		}

		protected SettingsFile SourceSettings
		{
			get
			{
				return this._sourceSettings;
			}
		}

		protected SettingsFile TargetSettings
		{
			get
			{
				return this._targetSettings;
			}
		}

		protected IUserMessages UserMessages
		{
			get
			{
				return this._userMessages;
			}
		}

		/// <summary>
		/// Each call replaces the target file and the callbacks and starts another thread. fileName
		/// goes to the new SettingsFile and, together with the source path, to its
		/// SettingsFileDifference.
		/// </summary>
		public void Convert(string fileName, IUserMessages userMessages, Action<SettingsFile> conversionFinished, Action<string> conversionFailed)
		{
			// EditSettings, FinishSettingsConversion and SignalConversionFailed use this context; a
			// thread without one gets the default, which reports on the thread pool.
			this._synchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
			this._targetSettings = new SettingsFile(this.SourceSettings, this.TargetSidDocument, fileName, new SettingsFileDifference(this.SourceSettings.FilePath, fileName));
			this._userMessages = userMessages;
			this._conversionFinished = conversionFinished;
			this._conversionFailed = conversionFailed;
			// IsBackground keeps a running conversion from holding the process open. All fields
			// are assigned before Start, so the new thread sees them.
			this._conversionThread = new Thread(new ThreadStart(this.RunConversion))
			{
				Name = this.GetType().ToString() + " _conversionThread",
				IsBackground = true
			};
			this._conversionThread.Start();
		}

		/// <summary>
		/// Outcomes already posted but not yet run are dropped too, since the posted delegates read
		/// these fields again.
		/// </summary>
		public void ClearListeners()
		{
			this._conversionFailed = null;
			this._conversionFinished = null;
		}

		private readonly object _editSettingsWaitObject = new object();

		/// <summary>
		/// The name is resolved in the target SID first, so an unknown name throws before the file
		/// is touched.
		/// </summary>
		public void RemoveSettingFromTarget(string settingName)
		{
			this.TargetSettings.RemoveSetting(this.GetTargetDescriptor(new ParameterName(settingName)).Name);
		}

		/// <summary>
		/// Runs on the conversion thread. Names are resolved here, so any missing one throws before
		/// the editor opens. Send runs the editor call on the captured context and returns when
		/// that call returns; this thread then waits on the monitor until EditSettingsFinished
		/// pulses it.
		/// </summary>
		public void EditSettings(IEnumerable<string> settingsNames)
		{
			IList<IParameterDescriptor> descriptors = this.GetTargetDescriptors(settingsNames);
			this._synchronizationContext.Send(delegate(object state)
			{
				this._settingsEditor.EditSettings(this.TargetSettings, descriptors, new Action(this.EditSettingsFinished));
			}, null);
			lock (_editSettingsWaitObject)
			{
				Monitor.Wait(_editSettingsWaitObject);
			}
		}

		private void EditSettingsFinished()
		{
			lock (this._editSettingsWaitObject)
				Monitor.Pulse(this._editSettingsWaitObject);
		}

		/// <summary>
		/// Throws rather than returning null when the source lacks the name;
		/// OriginalSettingsContains turns that throw into false.
		/// </summary>
		protected IParameter GetOriginalSetting(string settingName)
		{
			IParameter setting = this.SourceSettings.GetIParameter(new ParameterName(settingName));
			if (setting == null)
				throw new Exception("ISettingsAccess.GetOriginalSetting: Setting not found: " + settingName);
			return setting;
		}

		/// <summary>
		/// With createIfDoesNotExist false, a missing setting throws. With true, it is added from
		/// its descriptor, which works for ParameterDescriptor and LogicManagerDescriptor and
		/// throws for any other descriptor type.
		/// </summary>
		protected IParameter GetTargetSetting(IParameterDescriptor descriptor, bool createIfDoesNotExist)
		{
			IParameter setting = this.TargetSettings.GetIParameter(descriptor.Name);
			if (setting == null)
			{
				if (!createIfDoesNotExist)
					throw new Exception("ISettingsAccess.GetTargetSetting: Setting not found: " + descriptor.Name.DisplayName);
				if (descriptor is ParameterDescriptor)
					setting = this.TargetSettings.AddSetting(descriptor as ParameterDescriptor, null);
				else
				{
					if (!(descriptor is LogicManagerDescriptor))
						throw new Exception("ISettingsAccess.GetTargetSetting: Descriptor type not supported: " + descriptor.Name);
					setting = this.TargetSettings.AddSetting(descriptor as LogicManagerDescriptor);
				}
			}
			return setting;
		}

		protected IParameterDescriptor GetTargetDescriptor(ParameterName settingName)
		{
			IParameterDescriptor descriptor = this.SearchTargetDescriptor(settingName);
			if (descriptor == null)
				throw new Exception("ISettingsAccess.GetTargetDescriptor: Setting descriptor not found: " + settingName);
			return descriptor;
		}

		/// <summary>
		/// Checks parameters, lookup tables, arrays, logic managers and structure parameters in
		/// that order and returns the first match, or null. An array that
		/// ArrayIsOutputArrayOrIndexArray flags throws instead of being returned.
		/// </summary>
		private IParameterDescriptor SearchTargetDescriptor(ParameterName settingName)
		{
			if (this.TargetSidDocument.ParameterDescriptors.Contains(settingName))
				return this.TargetSidDocument.ParameterDescriptors[settingName] as IParameterDescriptor;
			if (this.TargetSidDocument.LookupTableDescriptors.Contains(settingName))
				return this.TargetSidDocument.LookupTableDescriptors[settingName] as IParameterDescriptor;
			if (this.TargetSidDocument.ArrayDescriptors.Contains(settingName))
			{
				if (this.ArrayIsOutputArrayOrIndexArray(settingName))
					throw new Exception(string.Format("Setting descriptor {0} is either an output array or an index array. It must be retrieved using corresponding lookup table.", settingName));
				return this.TargetSidDocument.ArrayDescriptors[settingName] as IParameterDescriptor;
			}
			if (this.TargetSidDocument.LogicManagerDescriptors.Contains(settingName))
				return this.TargetSidDocument.LogicManagerDescriptors[settingName] as IParameterDescriptor;
			if (this.TargetSidDocument.StructureParameterDescriptors.ContainsKey(settingName))
				return this.TargetSidDocument.StructureParameterDescriptors[settingName];
			return null;
		}

		protected void ValidateValue(IParameter setting, TextValue value)
		{
			IBasicParameter basicParameter = setting as IBasicParameter;
			if (!(setting is IBasicParameter))
				throw new Exception("ISettingsAccess.ValidateValue: Setting is not a supported type: " + setting.Name.DisplayName);
			if (!basicParameter.IsValidValue(value))
				throw new Exception(string.Format("ISettingsAccess.ValidateValue: Value {0} is not valid for setting {1}.", value, setting.Name.DisplayName));
		}

		/// <summary>
		/// True when the name is a lookup table's own name or matches any index array of any lookup
		/// table in the target SID.
		/// </summary>
		private bool ArrayIsOutputArrayOrIndexArray(ParameterName settingName)
		{
			if (this.TargetSidDocument.LookupTableDescriptors.Contains(settingName))
				return true;
			foreach (LookupTableDescriptor lookupTableDescriptor in this.TargetSidDocument.LookupTableDescriptors.Values)
			{
				foreach (ParameterDescriptor indexArrayDescriptor in lookupTableDescriptor.IndexArrayDescriptors)
				{
					if (indexArrayDescriptor.Name == settingName)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The first name without a SID descriptor, or without a setting in the target file,
		/// throws, so the editor is never given a partial list.
		/// </summary>
		private IList<IParameterDescriptor> GetTargetDescriptors(IEnumerable<string> settingsNames)
		{
			List<IParameterDescriptor> parameterDescriptorList = new List<IParameterDescriptor>();
			foreach (string settingsName in settingsNames)
			{
				IParameterDescriptor targetDescriptor = this.GetTargetDescriptor(new ParameterName(settingsName));
				if (this.TargetSettings.GetIParameter(targetDescriptor.Name) == null)
					throw new Exception("ISettingsAccess.GetDescriptors: Setting not found: " + settingsName);
				parameterDescriptorList.Add(targetDescriptor);
			}
			return parameterDescriptorList;
		}

		/// <summary>
		/// The subclasses shown call this after the library's Convert returns. The early return
		/// only skips posting when nobody is listening at call time, and the partial flag is set on
		/// the captured context just before the callback receives the file.
		/// </summary>
		protected void FinishSettingsConversion()
		{
			if (this._conversionFinished == null)
				return;
			this._synchronizationContext.Post(delegate(object state)
			{
				this.UpdateTargetSettingsPartialFlag();
				// ClearListeners may have run since the post; then no one is told.
				this._conversionFinished?.Invoke(this.TargetSettings);
			}, null);
		}

		/// <summary>
		/// e.ToString() carries the exception type, message and stack trace to the failure
		/// callback.
		/// </summary>
		protected void SignalConversionFailed(Exception e)
		{
			if (this._conversionFailed == null)
				return;
			this._synchronizationContext.Post(delegate(object state)
			{
				this._conversionFailed?.Invoke(e.ToString());
			}, null);
		}

		/// <summary>
		/// Example: target SID settings A, B and C, with a target file holding A and B, leave C
		/// after Except; the count is 1, so the flag is true. If the SID supports groups, the flag
		/// is false whatever is missing.
		/// </summary>
		private void UpdateTargetSettingsPartialFlag()
		{
			bool isPartial = !this.TargetSidDocument.SupportsGroups && this.TargetSidDocument.Settings.Select(setting => setting.Name.DisplayName).Except(this.TargetSettings.Cast<IParameter>().Select(param => param.Name.DisplayName)).Count() > 0;
			this.TargetSettings.UpdatePartialFlag(isPartial);
		}

		/// <summary>
		/// Implements IUserMessages by discarding every message.
		/// </summary>
		private class NullUserMessages : IUserMessages
		{
			public void AddError(string error)
			{
			}

			public void AddWarning(string warning)
			{
			}

			public void AddInformation(string information)
			{
			}

			public void ClearMessages()
			{
			}

			public void RemoveMessage(string message)
			{
			}
		}
	}
}

/*
 * Gives a conversion library typed read and write access to the settings. RunConversion hands this
 * object to the library's Convert, and the library calls the Get...Value methods on the source and
 * target files and the SetValue overloads on the target. Every setter formats its value as
 * invariant-culture text and funnels into the private SetValue, which resolves the name in the
 * target SID, creates the setting if it is missing, validates and writes. The outcome reaches the
 * base class through FinishSettingsConversion or SignalConversionFailed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
	public class SettingsConversion1 : SettingsConversion, ISettingsAccess1, ISettingsWrite1
	{
		private ISettingsConversionLibrary1 _conversionLibrary;

		public SettingsConversion1(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, ISettingsConversionLibrary1 conversionLibrary) : base(targetSidDocument, originalSettings, settingsEditor)
		{
			this._conversionLibrary = conversionLibrary;
		}

		public override void Dispose()
		{
			base.Dispose();
			this._conversionLibrary = null;
		}

		/// <summary>
		/// True only when a library is present, its specification equals the target SID's, and it
		/// accepts the source file's SID specification; after Dispose it is always false.
		/// </summary>
		public override bool CanConvert
		{
			get
			{
				if (this._conversionLibrary != null && this._conversionLibrary.Specification.Equals(this.TargetSidDocument.Specification))
					return this._conversionLibrary.CanConvertFrom(this.SourceSettings.SidSpecification);
				return false;
			}
		}

		/// <summary>
		/// Blocks the conversion thread until the editor reports that it is finished, as the base
		/// method does.
		/// </summary>
		public void EditSettings(string[] settingsNames)
		{
			base.EditSettings(settingsNames);
		}

		/// <summary>
		/// Runs on the conversion thread. An exception from the library's Convert skips the finish
		/// path and is sent to the failure callback instead.
		/// </summary>
		protected override void RunConversion()
		{
			try
			{
				this._conversionLibrary.Convert(this.SourceSettings.SidSpecification, this, this.UserMessages);
				this.FinishSettingsConversion();
			}
			catch (Exception ex)
			{
				this.SignalConversionFailed(ex);
			}
		}

		/// <summary>
		/// Creates the target setting if the file lacks it, then validates before writing. An
		/// invalid value therefore throws without writing but leaves a newly created setting in
		/// place, and a setting that is not an IBasicParameter fails the cast with
		/// InvalidCastException.
		/// </summary>
		private void SetValue(string settingName, string value)
		{
			TextValue textValue = new TextValue(value);
			IBasicParameter parameter = (IBasicParameter)this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), true);
			this.ValidateValue(parameter, textValue);
			parameter.WriteValue(textValue, null, null);
		}

		/// <summary>
		/// Any exception from the lookup, not only the not-found one, yields false.
		/// </summary>
		public bool OriginalSettingsContains(string settingName)
		{
			try
			{
				this.GetOriginalSetting(settingName);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The getters use an as-cast, so a setting that is not an IBasicParameter gives null and a
		/// NullReferenceException; parsing the text is left to TextValue.
		/// </summary>
		public bool GetOriginalBooleanValue(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsBoolean();
		}

		/// <summary>
		/// Target getters pass createIfDoesNotExist false, so reading a setting the conversion has
		/// not yet added throws.
		/// </summary>
		public bool GetTargetBooleanValue(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsBoolean();
		}

		/// <summary>
		/// Invariant formatting writes True or False regardless of the thread's culture.
		/// </summary>
		public void SetValue(string settingName, bool value)
		{
			this.SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
		}

		public short GetOriginalInt16Value(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsShort();
		}

		public short GetTargetInt16Value(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsShort();
		}

		public void SetValue(string settingName, short value)
		{
			this.SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
		}

		public int GetOriginalInt32Value(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsInt();
		}

		public int GetTargetInt32Value(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsInt();
		}

		public void SetValue(string settingName, int value)
		{
			this.SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
		}

		public byte GetOriginalUInt8Value(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsByte();
		}

		public byte GetTargetUInt8Value(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsByte();
		}

		public void SetValue(string settingName, byte value)
		{
			this.SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
		}

		public ushort GetOriginalUInt16Value(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsUShort();
		}

		public ushort GetTargetUInt16Value(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsUShort();
		}

		public void SetValue(string settingName, ushort value)
		{
			this.SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
		}

		public uint GetOriginalUInt32Value(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsUInt();
		}

		public uint GetTargetUInt32Value(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsUInt();
		}

		public void SetValue(string settingName, uint value)
		{
			this.SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
		}

		public float GetOriginalFloat32Value(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsFloat();
		}

		public float GetTargetFloat32Value(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsFloat();
		}

		/// <summary>
		/// The r format writes a string that parses back to the same float, and the invariant
		/// culture keeps the dot: 1.5f becomes 1.5, never 1,5.
		/// </summary>
		public void SetValue(string settingName, float value)
		{
			this.SetValue(settingName, value.ToString("r", CultureInfo.InvariantCulture));
		}

		public decimal GetOriginalFixed16x16Value(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsDecimal();
		}

		public decimal GetTargetFixed16x16Value(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsDecimal();
		}

		/// <summary>
		/// Invariant formatting keeps the scale: 2.50m is written as 2.50.
		/// </summary>
		public void SetValue(string settingName, decimal value)
		{
			this.SetValue(settingName, value.ToString(CultureInfo.InvariantCulture));
		}

		public string GetOriginalStringValue(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsString();
		}

		public string GetTargetStringValue(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsString();
		}

		/// <summary>
		/// The text passes to the private SetValue unchanged; validation against the setting
		/// happens there.
		/// </summary>
		public void SetStringValue(string settingName, string value)
		{
			this.SetValue(settingName, value);
		}

		public string GetOriginalEnumeratedValue(string settingName)
		{
			return (this.GetOriginalSetting(settingName) as IBasicParameter).TextValue.AsString();
		}

		public string GetTargetEnumeratedValue(string settingName)
		{
			return (this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(settingName)), false) as IBasicParameter).TextValue.AsString();
		}

		/// <summary>
		/// Follows the same path as SetStringValue, so whether the text is accepted is decided by
		/// ValidateValue.
		/// </summary>
		public void SetEnumeratedValue(string settingName, string value)
		{
			this.SetValue(settingName, value);
		}
	}
}

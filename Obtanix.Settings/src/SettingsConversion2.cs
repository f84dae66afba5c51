/*
 * Gives a conversion library access to settings through wrapper objects instead of typed values.
 * RunConversion passes this object to the library, which reads source settings through the
 * Source... methods and builds the target through the Target... and AddTarget... methods. Each
 * AddTarget method resolves the name in the target SID, checks the descriptor kind and the number
 * of supplied values, adds the setting to the target file and writes through the same wrapper
 * types the Target getters return. Notes and the source name list are passed through as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
	public class SettingsConversion2 : SettingsConversion, 
		ISettingsAccess2
	{
		private ISettingsConversionLibrary2 _conversionLibrary;

		public SettingsConversion2(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, ISettingsConversionLibrary2 conversionLibrary) : base(targetSidDocument, originalSettings, settingsEditor)
		{
			this._conversionLibrary = conversionLibrary;
		}

		public override void Dispose()
		{
			base.Dispose();
			this._conversionLibrary = null;
		}

		/// <summary>
		/// Applies the same three checks as SettingsConversion1, against the
		/// ISettingsConversionLibrary2 instance.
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
		/// Runs on the conversion thread; a library exception skips FinishSettingsConversion and
		/// goes to the failure callback.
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
		/// The as-cast hands null to the wrapper when the source setting is not an IBasicParameter;
		/// a missing name throws in GetOriginalSetting.
		/// </summary>
		public IBasicSetting1 SourceBasicSetting(string name)
		{
			return new SourceBasicSetting1(this.GetOriginalSetting(name) as IBasicParameter);
		}

		/// <summary>
		/// Does not create anything: a setting absent from the target file throws, and
		/// AddTargetBasicSetting is the way to add one.
		/// </summary>
		public IBasicSetting1 TargetBasicSetting(string name)
		{
			return new TargetBasicSetting1(this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(name)), false) as IBasicParameter);
		}

		/// <summary>
		/// Only ParameterDescriptor names are accepted. A derived setting first gets its base:
		/// AddBase adds a bit-field base, and otherwise, for a computed descriptor, the computed
		/// base parameter is added. The setting itself is then added and its value is written
		/// through TargetBasicSetting1.
		/// </summary>
		public void AddTargetBasicSetting(string name, IConvertible value)
		{
			IParameterDescriptor descriptor = this.GetTargetDescriptor(new ParameterName(name));
			if (!(descriptor is ParameterDescriptor))
				throw new Exception(string.Format("ISettingsAccess.AddTargetBasicSetting: {0} is not a basic setting", descriptor.Name));
			ParameterDescriptor parameterDescriptor = (ParameterDescriptor)descriptor;
			// Short-circuit order matters here: AddBase runs only for derived settings, and the
			// computed base is added only when AddBase returned false.
			if (parameterDescriptor.IsDerived && !this.AddBase(parameterDescriptor) && parameterDescriptor.IsComputed)
				this.TargetSettings.AddSetting((ParameterDescriptor)this.GetTargetDescriptor(parameterDescriptor.ComputedBaseParameterName), this.TargetSidDocument);
			new TargetBasicSetting1((IBasicParameter)this.TargetSettings.AddSetting(parameterDescriptor, null)).Value = value;
		}

		public IArraySetting1 SourceArraySetting(string name)
		{
			return new SourceArraySetting(this.GetOriginalSetting(name) as IArrayParameter);
		}

		public IArraySetting1 TargetArraySetting(string name)
		{
			return new TargetArraySetting1(this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(name)), false) as IArrayParameter);
		}

		/// <summary>
		/// The size is read from the added parameter, so the setting is added before the count
		/// check and stays in the target if the count is wrong. Example: a four-element array given
		/// three values throws after being added.
		/// </summary>
		public void AddTargetArraySetting(string name, IEnumerable<IConvertible> values)
		{
      IParameterDescriptor parameterDescriptor = this.GetTargetDescriptor(new ParameterName(name));
      if (!(parameterDescriptor is ParameterDescriptor) || !(((ParameterDescriptor)parameterDescriptor).DataTypeDescriptor is IArrayDescriptor))
        throw new Exception(string.Format("ISettingsAccess.AddTargetArraySetting: {0} is not an array", parameterDescriptor.Name));
      IArrayParameter arrayParameter = (IArrayParameter) this.TargetSettings.AddSetting((ParameterDescriptor) parameterDescriptor, null);
      if (values.Count() != arrayParameter.Size)
        throw new Exception(string.Format("ISettingsAccess.AddTargetArraySetting: The values length for {0} is incorrect", parameterDescriptor.Name));
      new TargetArraySetting1(arrayParameter).SetValue(values);
		}

		/// <summary>
		/// Returns null when the source setting is neither a structure nor a logic manager; only
		/// the structure wrapper also receives the source file.
		/// </summary>
		public IStructureSetting1 SourceStructureSetting(string name)
		{
      IParameter originalSetting = this.GetOriginalSetting(name);
      if (originalSetting is StructureParameter)
        return new SourceStructureSetting1((StructureParameter)originalSetting, this.SourceSettings);
      if (originalSetting is LogicManagerParameter)
        return new SourceLogicManagerSetting1((LogicManagerParameter)originalSetting);
      return null;
		}

		/// <summary>
		/// Unlike the other Target getters, this passes true, so a missing structure or logic
		/// manager is added to the target file first.
		/// </summary>
		public IStructureSetting1 TargetStructureSetting(string name)
		{
      IParameter targetSetting = this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(name)), true);
      if (targetSetting is StructureParameter)
        return new TargetStructureSetting1((StructureParameter)targetSetting, this.TargetSettings);
      if (targetSetting is LogicManagerParameter)
        return new TargetLogicManagerSetting1((LogicManagerParameter)targetSetting);
      return null;
		}

    /// <summary>
    /// For a structure, the number of entries must equal the data type's field count, and this is
    /// checked before the setting is added. For a logic manager, the setting is added first and
    /// exactly ten entries are required. Each key is then written through the wrapper's Field.
    /// </summary>
    public void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues)
    {
      IParameterDescriptor parameterDescriptor = this.GetTargetDescriptor(new ParameterName(name));
      if (!(parameterDescriptor is StructureParameterDescriptor) && !(parameterDescriptor is LogicManagerDescriptor))
        throw new Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: {0} is neither a structure nor a logic manager ", parameterDescriptor.Name));
      if (parameterDescriptor is StructureParameterDescriptor)
      {
        StructureParameterDescriptor structureDescriptor = (StructureParameterDescriptor) parameterDescriptor;
        if (fieldValues.Count != structureDescriptor.DataType.Fields.Count)
          throw new Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: The fieldValues length for {0} is incorrect", parameterDescriptor.Name));
        IParameter parameter = this.TargetSettings.AddSetting(structureDescriptor, this.TargetSidDocument);
        foreach (KeyValuePair<string, IConvertible> keyValuePair in fieldValues)
          new TargetStructureSetting1((StructureParameter) parameter, this.TargetSettings).Field(keyValuePair.Key).Value = keyValuePair.Value;
      }
      else if (parameterDescriptor is LogicManagerDescriptor)
      {
        LogicManagerDescriptor logicDescriptor = (LogicManagerDescriptor) parameterDescriptor;
        LogicManagerParameter logicManagerParameter = (LogicManagerParameter) this.TargetSettings.AddSetting(logicDescriptor);
        if (fieldValues.Count != 10)
          throw new Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: The fieldValues length for {0} is incorrect", parameterDescriptor.Name));
        foreach (KeyValuePair<string, IConvertible> keyValuePair in fieldValues)
          new TargetLogicManagerSetting1(logicManagerParameter).Field(keyValuePair.Key).Value = keyValuePair.Value;
      }
    }

    /// <summary>
    /// The as-cast passes null to the wrapper when the source setting is not a
    /// LookupTableParameter.
    /// </summary>
    public ILookupTableSetting1 SourceLookupTableSetting(string name)
		{
			return new SourceLookupTableSetting1(this.GetOriginalSetting(name) as LookupTableParameter);
		}

		public ILookupTableSetting1 TargetLookupTableSetting(string name)
		{
			return new TargetLookupTableSetting1(this.GetTargetSetting(this.GetTargetDescriptor(new ParameterName(name)), false) as LookupTableParameter);
		}

    /// <summary>
    /// Works in order: the table is added, the output array is checked and written, and then the
    /// number of index lists must equal the descriptor's IndexCount. A failure in a later step
    /// throws after the earlier steps have already changed the target.
    /// </summary>
    public void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues)
    {
      IParameterDescriptor parameterDescriptor = this.GetTargetDescriptor(new ParameterName(name));
      if (!(parameterDescriptor is LookupTableDescriptor))
        throw new Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: {0} is not a lookup table", parameterDescriptor.Name));
      LookupTableDescriptor tableDescriptor = (LookupTableDescriptor) parameterDescriptor;
      LookupTableParameter lookupTableParameter = (LookupTableParameter) this.TargetSettings.AddSetting(tableDescriptor);
      TargetLookupTableSetting1 tableSetting = new TargetLookupTableSetting1(lookupTableParameter);
      if (outputArrayValues.Count() != lookupTableParameter.OutputArray.Size)
        throw new Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: The output array value length for {0} is incorrect", lookupTableParameter.OutputArray.Name));
      ((TargetArraySetting1) tableSetting.OutputArray()).SetValue(outputArrayValues);
      if (indexArrayValues.Count != tableDescriptor.IndexCount)
        throw new Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: The index array value length for {0} is incorrect", parameterDescriptor.Name));
      // Each value list is checked against, and written to, the index array its key names,
      // whatever the dictionary's enumeration order.
      foreach (KeyValuePair<string, IEnumerable<IConvertible>> keyValuePair in indexArrayValues)
      {
        // First throws InvalidOperationException when no index array's descriptor name matches the
        // key.
        IArrayParameter indexArray = lookupTableParameter.IndexArrays.First(array => array.Descriptor.Name.ToString() == keyValuePair.Key);
        if (keyValuePair.Value.Count() != indexArray.Size)
          throw new Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: The index array value length for {0} is incorrect", indexArray.Name));
        
        ((TargetArraySetting1) tableSetting.IndexArray(keyValuePair.Key)).SetValue(keyValuePair.Value);
      }
    }

    public string SourceNotes
		{
			get
			{
				return this.SourceSettings.Notes;
			}
		}

		public void SetTargetNotes(string notes)
		{
			this.TargetSettings.Notes = notes;
		}

		/// <summary>
		/// The names come from the source file, so the library can walk them to pick what to
		/// convert.
		/// </summary>
		public ICollection<string> SourceSettingNames
		{
			get
			{
				return this.SourceSettings.GetParameterNames();
			}
		}

		/// <summary>
		/// Adds the base parameter of a bit-field setting and returns true. It returns false for a
		/// setting that is not a bit field, or whose base descriptor is not a ParameterDescriptor,
		/// which lets AddTargetBasicSetting fall back to the computed base. A base name missing
		/// from the SID throws.
		/// </summary>
		private bool AddBase(ParameterDescriptor parameterDescriptor)
		{
			if (parameterDescriptor.IsBitField)
			{
				ParameterName fieldBaseParameterName = parameterDescriptor.BitFieldBaseParameterName;
				IParameterDescriptor targetDescriptor = this.GetTargetDescriptor(fieldBaseParameterName);
        ParameterDescriptor bitFieldBase = targetDescriptor as ParameterDescriptor;
        if (targetDescriptor is ParameterDescriptor)
        {
          this.TargetSettings.AddSetting(bitFieldBase, null);
          return true;
        }
			}
			return false;
		}
	}
}

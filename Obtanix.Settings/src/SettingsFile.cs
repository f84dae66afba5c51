/*
 * Keeps a device's settings as parameters keyed by name, acting as a parameter document with no
 * device or session behind it. Settings come in through Load, through the converting constructor,
 * or through the AddSetting overloads, and all of them end in Add. Add stores the parameter and
 * forwards its Changed event as the file's own. Lookups cast the stored parameter to the kind
 * asked for, and a structure field is made on demand from its structure. Save writes the header
 * and the settings back, while device-only parts such as functions, event status, saving values
 * and LockIO are empty or refused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Settings.Serialization;
using Obtanix.Settings.SettingsComparison;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Settings
{
    /// <summary>
    /// A device's settings kept in a file: a parameter document with no device behind it, whose
    /// parameters hold their values in settings value caches. On disk the file is its header as
    /// JSON text, the FormattedStream header terminator, then the header and the settings as
    /// gzip-compressed JSON.
    /// </summary>
    public class SettingsFile : ISettingsFile, IEnumerable
    {
        /// <summary>The format version written; 25 and 26 are still read.</summary>
        public const int CurrentVersion = 27;

        /// <summary>
        /// Keyed by ParameterName, with IParameter values. There is one entry per name, so a second
        /// Add under the same name replaces the first.
        /// </summary>
        private readonly Hashtable _settings = new Hashtable();
        /// <summary>
        /// Shared with every structure parameter the file creates, and handed out through
        /// ParameterWriteScheduler.
        /// </summary>
        private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        /// <summary>
        /// A new file starts at the current format version. Load replaces this header with the one
        /// it reads.
        /// </summary>
        private SettingsHeader _header = new SettingsHeader { Version = CurrentVersion };
        /// <summary>
        /// Set only by AssociateWith, so a file from Load has no SID document until it is
        /// associated.
        /// </summary>
        private ISidDocument _sidDocument;

        public SettingsFile(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// The source's settings made over for the target SID: each setting that the target holds
        /// under the same name and of the same kind, with the source's value where the target
        /// takes it. The difference records the settings that the source holds alone, and those of
        /// the target that it lacks.
        /// </summary>
        public SettingsFile(SettingsFile source, ISidDocument target, string filePath, SettingsFileDifference difference)
            : this(filePath)
        {
            // Notes are carried over, and the header takes the target SID's specification and
            // description before any setting is mapped.
            Difference = difference;
            Notes = source.Notes;
            AssociateWith(target);
            var fileName = Path.GetFileName(filePath);
            var sourceFileName = Path.GetFileName(source.FilePath);
            foreach (IParameter setting in source)
            {
                // The source side is named by this file's name, the file that lacks it. The target
                // side is built from the target's descriptor with no value and named by the source
                // file's name.
                var sourceSetting = NameDifferenceFactory.BuildNameDifference(setting, fileName);
                var descriptor = TargetDescriptor(target, SettingsSaver.SettingName(setting));
                var targetSetting = descriptor == null ? null : NameDifferenceFactory.BuildNameDifference(descriptor, null, sourceFileName);
                // Mapping adds the setting to this file with the source's value, and only when the
                // target's difference accepts it; otherwise copy stays null.
                var copy = targetSetting != null && targetSetting.CanMap(sourceSetting) ? targetSetting.MapValue(sourceSetting, this, target) : null;
                // A basic copy whose value the target rejects is removed again and counted as
                // unmapped.
                if (copy is IBasicParameter basic && !basic.IsValidValue(basic.TextValue))
                {
                    RemoveSetting(descriptor.Name);
                    copy = null;
                }
                // Each unmapped source setting is listed as a value difference with no second
                // parameter, and as found only in the source file.
                if (copy == null)
                {
                    difference.Differences.Add(new ValueDifference(setting.Name.DisplayName, setting, null));
                    difference.OnlyInFile1.Add(sourceSetting);
                }
            }
            // This runs after the mapping, so target settings added along the way, such as a
            // derived setting's base parameter, are not counted as missing.
            foreach (var descriptor in target.Settings.Where(descriptor => !_settings.Contains(descriptor.Name)))
            {
                difference.OnlyInFile2.Add(NameDifferenceFactory.BuildNameDifference(descriptor, null, sourceFileName));
            }
        }

        /// <summary>The target SID's descriptor of a setting of that name, of any kind but an array of a lookup table.</summary>
        private static IParameterDescriptor TargetDescriptor(ISidDocument target, ParameterName name)
        {
            // Structures are looked up first. The other tables are then tried in turn and the
            // first non-null result wins. A result that is not an IParameterDescriptor gives null.
            if (target.StructureParameterDescriptors.TryGetValue(name, out var structure))
            {
                return structure;
            }
            return (target.ParameterDescriptors[name] ?? target.ArrayDescriptors[name] ?? target.LookupTableDescriptors[name] ?? target.LogicManagerDescriptors[name]) as IParameterDescriptor;
        }

        /// <summary>Reads a settings file; a file that is not one, or is damaged, throws.</summary>
        public static SettingsFile Load(string filePath)
        {
            var settingsFile = new SettingsFile(filePath);
            var serializer = new SettingsJsonSerializer();
            // The header is read first, because its version decides how the settings are read.
            settingsFile._header = serializer.DeserializeHeader(File.OpenRead(filePath));
            using (var context = new SettingsFileSerializationContext(settingsFile._header.Version))
            using (var stream = File.OpenRead(filePath))
            {
                // The file itself is put into the context under "IParameterDocument" before the
                // settings are read, so it is there while they deserialize.
                context.StoreTemporary(settingsFile, null, "IParameterDocument");
                var settings = serializer.DeserializeSettingsParams(settingsFile._header.Version,
                    new StreamingContext(StreamingContextStates.File, context), stream, filePath);
                foreach (DictionaryEntry setting in settings)
                {
                    // Each entry is stored through Add, so the file's Changed event covers loaded
                    // settings too.
                    settingsFile.Add((ParameterName)setting.Key, (IParameter)setting.Value);
                }
            }
            // The version read only steers reading. A later Save writes the current format.
            settingsFile._header.Version = CurrentVersion;
            return settingsFile;
        }

        public string FilePath { get; }

        /// <summary>For a file converted from another, how the two differ.</summary>
        public SettingsFileDifference Difference { get; }

        public void Save(Action saveFinished, Action<string> saveFailed)
        {
            try
            {
                // File.Create overwrites any existing file at FilePath.
                using (var stream = File.Create(FilePath))
                {
                    // The header is written first as plain JSON text, so it can be read without
                    // decompressing. The gzip part then holds the header again along with the
                    // settings.
                    var headerText = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Header = _header }));
                    stream.Write(headerText, 0, headerText.Length);
                    stream.WriteByte(FormattedStream.HeaderTerminator);
                    // The gzip stream is disposed before the file stream, so its compressed data
                    // is flushed into the file.
                    using (var gzipStream = new GZipStream(stream, CompressionMode.Compress))
                    {
                        new SettingsJsonSerializer().Serialize(_header, _settings, gzipStream, CurrentVersion);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while writing reports its message and skips saveFinished. The file
                // on disk may be left partly written.
                saveFailed(e.Message);
                return;
            }
            // This runs only after both streams have closed without error.
            saveFinished();
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the parameters, not their names, in the Hashtable's order rather than the
            // order they were added.
            return _settings.Values.GetEnumerator();
        }

        #region Header

        public string SidSpecification => _header.SidSpecification;
        public ApplicationIdentifier SidIdentifier => _header.SidIdentifier;
        public string ApplicationDescription => _header.ApplicationDescription;
        public bool StrictSpecificationCompatibility => _header.StrictSpecificationCompatibility;
        public PartialSettingsAllowed PartialSettingsCreationAllowed => _header.PartialSettingsCreationAllowed;
        public bool IsPartial => _header.IsPartial;

        public string Notes
        {
            get { return _header.Notes; }
            set { _header.Notes = value; }
        }

        public void UpdatePartialFlag(bool isPartial)
        {
            _header.IsPartial = isPartial;
        }

        public void AssociateWith(ISidDocument sidDocument)
        {
            // Only the specification and description are replaced; the other header fields stay as
            // they are.
            _sidDocument = sidDocument;
            _header.SidSpecification = sidDocument.Specification;
            _header.ApplicationDescription = sidDocument.ApplicationDescription;
        }

        #endregion

        #region Settings

        public IParameter AddSetting(ParameterDescriptor descriptor, ISidDocument sidDocument)
        {
            return AddSetting(descriptor, descriptor.InitialValue, sidDocument);
        }

        /// <summary>
        /// A derived setting is added over its base parameter, taken from the SID when the file
        /// lacks it, and the value is written through it.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor, TextValue value, ISidDocument sidDocument)
        {
            if (descriptor.IsDerived)
            {
                // A computed setting rests on its computed base parameter; any other derived
                // setting rests on its bit field base.
                var baseName = descriptor.IsComputed ? descriptor.ComputedBaseParameterName : descriptor.BitFieldBaseParameterName;
                if (!_settings.Contains(baseName))
                {
                    // The missing base is added with its initial value from the SID. If the base
                    // is itself derived, this call adds its own base first.
                    AddSetting((ParameterDescriptor)sidDocument.ParameterDescriptors[baseName], sidDocument);
                }
                var derived = (IBasicParameter)AddDerivedSettingWithExistingBaseParameter(descriptor);
                // A null value leaves the derived setting as its base makes it.
                if (value != null)
                {
                    derived.WriteValue(value, null);
                }
                return derived;
            }
            if (descriptor.DataTypeDescriptor is IArrayDescriptor)
            {
                // An array goes through NewArrayParameter, which turns the value into device form.
                return Add(descriptor.Name, NewArrayParameter(descriptor, value));
            }
            if (descriptor is StructureFieldParameterDescriptor fieldDescriptor)
            {
                // The field works over the structure the file holds under BaseParameterName. The
                // value is written through it before the field is stored.
                var field = new StructureFieldParameter(fieldDescriptor, GetStructureParameter(fieldDescriptor.BaseParameterName), this);
                field.WriteValue(value, null);
                return Add(descriptor.Name, field);
            }
            // Any other descriptor becomes a basic parameter holding the value as given.
            return Add(descriptor.Name, new BasicParameter(new BasicParameterValueCache(value), descriptor, this));
        }

        public IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor)
        {
            // The base must already be in the file. A bit field casts it to INumericParameter,
            // while a computed parameter is given the file itself.
            IParameter derived = derivedDescriptor.IsComputed
                ? new ComputedParameter(derivedDescriptor, this)
                : new BitFieldParameter(derivedDescriptor, (INumericParameter)Parameter(derivedDescriptor.BitFieldBaseParameterName));
            return Add(derivedDescriptor.Name, derived);
        }

        public IParameter AddSetting(LookupTableDescriptor descriptor)
        {
            return AddSetting(descriptor, descriptor.OutputArrayDescriptor.InitialValue,
                descriptor.IndexArrayDescriptors.Select(index => index.InitialValue).ToList());
        }

        public IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            // Index values are matched to IndexArrayDescriptors by position, so indexValues needs
            // an entry for each index array.
            var indexArrays = descriptor.IndexArrayDescriptors.Select((index, n) => NewArrayParameter(index, indexValues[n])).ToArray();
            return Add(descriptor.Name, new LookupTableParameter(descriptor, NewArrayParameter(descriptor.OutputArrayDescriptor, outputValue), indexArrays));
        }

        /// <summary>A new logic manager has every field 0.</summary>
        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor)
        {
            // One 0, boxed as int, for each value of LogicFieldEnumerator.
            return AddSetting(descriptor, new LogicManagerValue(Enumerable.Repeat<IConvertible>(0, Enum.GetValues(typeof(LogicFieldEnumerator)).Length).ToArray()));
        }

        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor, LogicManagerValue value)
        {
            return (ILogicManagerParameter)Add(descriptor.Name, new LogicManagerParameter(new LogicManagerParameterValueCache(value), descriptor, this));
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument)
        {
            // sidDocument is not used here or in the next overload; both end in the value
            // overload.
            return AddSetting(descriptor, descriptor.InitialValue);
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument, TextValue value)
        {
            return AddSetting(descriptor, value);
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value)
        {
            // Structures share the file's write scheduler.
            return Add(descriptor.Name, new StructureParameter(new StructureParameterValueCache(value), descriptor, _parameterWriteScheduler));
        }

        public void RemoveSetting(ParameterName name)
        {
            // Removing a name the file lacks does nothing.
            _settings.Remove(name);
        }

        public ICollection<string> GetParameterNames()
        {
            // Lists the display names of stored settings only. Structure fields reached through
            // GetIParameter are not listed.
            return _settings.Keys.Cast<ParameterName>().Select(name => name.DisplayName).ToList();
        }

        /// <summary>A structure's field is found under the structure's name and its own, over the structure.</summary>
        public IParameter GetIParameter(ParameterName paramName)
        {
            // The Hashtable gives null for a missing name, so the lookup then falls through to the
            // structure field search.
            return _settings[paramName] as IParameter ?? StructureField(paramName);
        }

        /// <summary>The SID's descriptor of the field where the file has one, else one made from the structure's data type.</summary>
        private StructureFieldParameter StructureField(ParameterName name)
        {
            foreach (var structure in _settings.Values.OfType<StructureParameter>())
            {
                // Each structure's field names are built from the structure's name and the field's
                // name, and the position of a match is the field's index.
                var index = structure.Descriptor.Fields.Select(field => new ParameterName(structure.Name, field.Name)).ToList().IndexOf(name);
                if (index >= 0)
                {
                    // The SID's descriptor is used when the file is associated and the SID's entry
                    // is a field descriptor.
                    var descriptor = _sidDocument?.ParameterDescriptors[name] as StructureFieldParameterDescriptor ?? new StructureFieldParameterDescriptor
                    {
                        Name = name, DataTypeDescriptor = structure.Descriptor.Fields[index].DataType, Index = index, BaseParameterName = structure.Name
                    };
                    // A new field object is made on each call and is never stored in the file.
                    return new StructureFieldParameter(descriptor, structure, this);
                }
            }
            // No stored structure has a field of that name.
            return null;
        }

        private IParameter Add(ParameterName name, IParameter parameter)
        {
            // The parameter is stored, and then any change to it raises the file's Changed event
            // with the file as sender.
            _settings[name] = parameter;
            parameter.Changed += changed => Changed?.Invoke(this);
            return parameter;
        }

        /// <summary>The array's cache holds device values; the value given is shown.</summary>
        private ArrayParameter NewArrayParameter(ParameterDescriptor descriptor, TextValue value)
        {
            // The value given is in user form and is converted to device form; null stays null.
            value = value == null ? null : ((IArrayDescriptor)descriptor.DataTypeDescriptor).UserToDevice(value);
            // A multi-parameter array descriptor picks the cache whose IsMultiParameterArray is
            // true.
            var valueCache = descriptor.DataTypeDescriptor is MultiParameterArrayDescriptor
                ? new MultiParameterArrayParameterValueCache(value)
                : new ArrayParameterValueCache(value);
            return new ArrayParameter(valueCache, descriptor, this);
        }

        #endregion

        #region IParameterDocument

        public IBasicParameter Parameter(ParameterName paramName)
        {
            // Gives null when the name is missing or the setting is of another kind. The lookups
            // below behave the same way.
            return _settings[paramName] as IBasicParameter;
        }

        public IBasicParameter Parameter(ParameterDescriptor pd)
        {
            return Parameter(pd.Name);
        }

        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            return _settings[arrayName] as IArrayParameter;
        }

        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            return _settings[tableName] as LookupTableParameter;
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            return _settings[name] as ILogicManagerParameter;
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            return _settings[name] as StructureParameter;
        }

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            // Only bitDescriptor's name is used.
            return _settings[bitDescriptor.Name] as BitFieldParameter;
        }

        public string[] SearchValue(Regex regex, ParameterName parameterName)
        {
            // A name with no setting gives an empty array.
            return GetIParameter(parameterName)?.GetMatchingValues(regex) ?? new string[0];
        }

        /// <summary>A file holds no functions or event status parameters.</summary>
        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            return null;
        }

        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            return null;
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            return null;
        }

        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            return null;
        }

        /// <summary>
        /// True as soon as one stored parameter reports changes. Structure fields made on demand
        /// are not counted.
        /// </summary>
        public bool HasChanged => _settings.Values.Cast<IParameter>().Any(parameter => parameter.HasChanges);

        public event ChangeStatusEventHandler Changed;

        public ISidDocument SidDocument => _sidDocument;

        /// <summary>No session reaches a file.</summary>
        public ISession Session { get; set; }

        public bool IsCompatibleWithSession(ISession session)
        {
            return false;
        }

        public ToolDeviceToSidSpecificationsMap ToolDeviceToSidSpecificationsMap { get; set; }

        public bool IsAssociatedWithDevice(DeviceName deviceName)
        {
            // False when no map has been set.
            return ToolDeviceToSidSpecificationsMap != null && ToolDeviceToSidSpecificationsMap.Name.Equals(deviceName);
        }

        /// <summary>A file's settings go to a device through the target document's device settings instead.</summary>
        public IDeviceSettings GetSettingsForRead()
        {
            return null;
        }

        public IDeviceSettings GetSettingsForWrite()
        {
            return null;
        }

        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            // Only writeable parameters that are not lookup tables are passed on, in the
            // Hashtable's order.
            var parameters = _settings.Values.Cast<IParameter>().Where(parameter => parameter.IsWriteable && !(parameter is LookupTableParameter)).ToList();
            return new ParameterWriter(parameters, targetParameterDocument, writeFinished, writeFailed);
        }

        public ParameterWriteScheduler ParameterWriteScheduler => _parameterWriteScheduler;

        /// <summary>
        /// Both are false, matching SaveValues and LockIO, which throw.
        /// </summary>
        public bool SupportsLockIO => false;
        public bool SupportsSaveValues => false;
        public string LockIOConfirmationMessage => null;

        public void SaveValues(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSave, Action<string, Action> confirmSave, Action<string> saveDisabled)
        {
            throw new NotSupportedException();
        }

        public void CancelSave()
        {
        }

        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string, Action> confirmLockIO, Action<string> lockIODisabled)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }

        #endregion

        #region IDescriptorProvider

        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
        {
            // Cases are tried in order, so the first matching kind gives the descriptor. A name
            // with no setting gives null.
            switch (GetIParameter(toolParameterName.ParameterName))
            {
                case IBasicOrArrayParameter parameter: return parameter.Descriptor;
                case LookupTableParameter table: return table.Descriptor;
                case ILogicManagerParameter logicManager: return logicManager.Descriptor;
                case StructureParameter structure: return structure.Descriptor;
                default: return null;
            }
        }

        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
        {
            // Goes through GetIParameter, so a structure field is found too when its parameter is
            // an IBasicParameter.
            return (GetIParameter(toolParameterName.ParameterName) as IBasicParameter)?.Descriptor;
        }

        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
        {
            // Only stored settings are searched.
            return GetArrayParameter(toolParameterName.ParameterName)?.Descriptor;
        }

        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
        {
            return GetTableParameter(toolParameterName.ParameterName)?.Descriptor;
        }

        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
        {
            return GetLogicManagerParameter(toolParameterName.ParameterName)?.Descriptor;
        }

        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
        {
            return null;
        }

        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
        {
            return null;
        }

        #endregion
    }
}

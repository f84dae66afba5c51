/*
 * Loads a settings conversion plugin assembly for the target document's specification and wraps it
 * in a SettingsConversion. The constructor calls LoadLibrary, which looks in the given directory
 * for a DLL named after the encoded specification and instantiates the first type in it that
 * implements either library interface. If the file is missing or loading fails, the library field
 * stays null and Build returns null. Otherwise Build chooses SettingsConversion1 or
 * SettingsConversion2 from the interface the instance implements. SettingsMap pairs a source name
 * difference with a target name difference and hands value mapping to the target side.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class SettingsConversionBuilder : IDisposable
    {
        private readonly string _settingsConversionDirectory;
        private Assembly _conversionAssembly;
        private readonly Sid.ISidDocument _targetSidDocument;
        private object _conversionLibrary;
        private readonly SettingsFile _sourceSettings;
        private readonly ISettingsEditor _settingsEditor;

        public SettingsConversionBuilder(Sid.ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, string settingsConversionDirectory)
        {
            _targetSidDocument = targetSidDocument;
            _sourceSettings = originalSettings;
            _settingsEditor = settingsEditor;

            _settingsConversionDirectory = settingsConversionDirectory;
            LoadLibrary();
        }

        /// <summary>
        /// Only clears the references to the assembly and the library instance and releases nothing
        /// else.
        /// </summary>
        public void Dispose()
        {
            _conversionAssembly = null;
            _conversionLibrary = null;
        }

        public SettingsConversion Build()
        {
            // An instance that implements both interfaces gets SettingsConversion1, because this
            // check runs first.
            if (_conversionLibrary is ISettingsConversionLibrary1)
            {
                return new SettingsConversion1(_targetSidDocument, _sourceSettings, _settingsEditor, _conversionLibrary as ISettingsConversionLibrary1);
            }

            if (_conversionLibrary is ISettingsConversionLibrary2)
            {
                return new SettingsConversion2(_targetSidDocument, _sourceSettings, _settingsEditor, _conversionLibrary as ISettingsConversionLibrary2);
            }
            // Reached when LoadLibrary found no file or traced an error, which leaves
            // _conversionLibrary null.
            return null;
        }

        private void LoadLibrary()
        {
            try
            {
                // The specification is encoded before it is used as a file name, and ".dll" is
                // appended to the result.
                string fileName = Path.Combine(_settingsConversionDirectory,
                                    Sid.FilenameStringConverter.Encode(_targetSidDocument.Specification) + ".dll");
                if (!File.Exists(fileName))
                {
                    // A missing plugin is not treated as an error: the library stays null and
                    // Build later returns null.
                    return;
                }

                _conversionAssembly = Assembly.LoadFile(fileName);
                CreateLibraryInstance();
            }
            catch (Exception ex)
            {
                // Every failure here, including the exception thrown by CreateLibraryInstance, is
                // only traced, so the constructor does not throw from loading.
                Trace.WriteLine(ex.ToString());
            }
        }

        private void CreateLibraryInstance()
        {
            foreach (var conversionLibraryType in _conversionAssembly.GetTypes())
            {
                // GetInterface matches on the interface's simple name, not its type identity, so
                // the check works whichever assembly defines the interfaces.
                if (null != conversionLibraryType.GetInterface("ISettingsConversionLibrary1")
                    || null != conversionLibraryType.GetInterface("ISettingsConversionLibrary2"))
                {
                    // Only the first matching type in GetTypes order is instantiated, and
                    // CreateInstance uses that type's public parameterless constructor.
                    _conversionLibrary = _conversionAssembly.CreateInstance(conversionLibraryType.FullName);
                    return;
                }
            }
            // LoadLibrary catches and traces this exception, so the builder ends up with no
            // library.
            throw new Exception("Loaded assembly is not a conversion library!!! It neither implements ISettingsConversionLibrary1 nor ISettingsConversionLibrary2!!!");
        }
    }

    public class SettingsMap
    {
        /// <summary>
        /// MapString fills this with the source parameter name followed by the target parameter
        /// name.
        /// </summary>
        const string MapItemString = "{0} --> {1}";

        public SettingsMap(BaseNameDifference sourceNameDifference, BaseNameDifference targetNameDifference)
        {
            SourceSettingNameDifference = sourceNameDifference;
            TargetSettingNameDifference = targetNameDifference;
            // The display value is taken from the source side once, when the map is constructed.
            DisplayValue = SourceSettingNameDifference.DisplayValue;
        }

        public string MapString
        {
            get
            {
                return String.Format(MapItemString, OriginalParameterDescriptor.Name.ToString(), TargetParameterDescriptor.Name.ToString());
            }
        }

        public Sid.TextValue DisplayValue { get; }

        public Sid.IParameterDescriptor OriginalParameterDescriptor
        {
            get
            {
                return SourceSettingNameDifference.Descriptor;
            }
        }

        public Sid.IParameterDescriptor TargetParameterDescriptor
        {
            get
            {
                return TargetSettingNameDifference.Descriptor;
            }
        }

        public BaseNameDifference SourceSettingNameDifference { get; }
        public BaseNameDifference TargetSettingNameDifference { get; }

        /// <summary>
        /// The target side performs the conversion and receives the source side so it can read from
        /// it.
        /// </summary>
        public IParameter MapValue(SettingsFile settingsFile, Sid.ISidDocument sidDocument)
        {
            return TargetSettingNameDifference.MapValue(SourceSettingNameDifference, settingsFile, sidDocument);
        }
    }
}

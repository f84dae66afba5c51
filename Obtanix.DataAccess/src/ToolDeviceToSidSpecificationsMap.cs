/*
 * Holds one device name's list of SID description-to-document mappings, one of which is the
 * default. Edits are reported through Changed, PropertyChanged, Renamed and
 * DefaultSpecificationChanged. The collection's CollectionChanged handler attaches and detaches
 * each mapping's SpecificationChanged listener, so mappings added or removed later are tracked
 * automatically. The map can be saved through binary ISerializable or opt-in JSON. In both cases
 * the collection handler and mapping listeners are attached only when the document serialization
 * context raises DeserializationFinished. Dispose detaches the handlers and clears every event.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// With OptIn, only the three JsonProperty fields are written to JSON; events and other state
    /// are excluded.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ToolDeviceToSidSpecificationsMap : ISerializable, IDisposable, INotifyPropertyChanged
    {
        public event Action<ToolDeviceToSidSpecificationsMap, String> Renamed;
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action Changed;
        public event Action DefaultSpecificationChanged;

        [JsonProperty(PropertyName = "DeviceName")]
        private DeviceName _name;

        [JsonProperty(PropertyName = "DefaultSidDescriptionToSidDocumentMap")]
        private SidDescriptionToSidDocumentMap _defaultSidDescriptionToSidDocumentMap;

        [JsonProperty(PropertyName = "SidDescriptionToSidDocumentMaps")]
        private ObservableCollection<SidDescriptionToSidDocumentMap> _sidDescriptionToSidDocumentMaps = new ObservableCollection<SidDescriptionToSidDocumentMap>();

        /// <summary>
        /// The collection handler is subscribed before the default map is added, so the default
        /// gets its SpecificationChanged listener through SidDescriptionToSidDocumentMapsChanged.
        /// </summary>
        public ToolDeviceToSidSpecificationsMap(DeviceName name, SidDescription sidDescription)
        {
            _name = name;
            _name.Renamed += NotifyRenamed;

            _sidDescriptionToSidDocumentMaps.CollectionChanged += SidDescriptionToSidDocumentMapsChanged;

            _defaultSidDescriptionToSidDocumentMap = new SidDescriptionToSidDocumentMap(name, sidDescription);

            _sidDescriptionToSidDocumentMaps.Add(_defaultSidDescriptionToSidDocumentMap);
        }

        public ToolDeviceToSidSpecificationsMap(DeviceName name, ISidDocument sidDocument)
        {
            _name = name;
            _name.Renamed += NotifyRenamed;

            _sidDescriptionToSidDocumentMaps.CollectionChanged += SidDescriptionToSidDocumentMapsChanged;

            _defaultSidDescriptionToSidDocumentMap = new SidDescriptionToSidDocumentMap(name, sidDocument);

            _sidDescriptionToSidDocumentMaps.Add(_defaultSidDescriptionToSidDocumentMap);
        }

        [JsonConstructor]
        public ToolDeviceToSidSpecificationsMap()
        {

        }

        /// <summary>
        /// The copy shares the same DeviceName instance but gets a shallow copy of each mapping.
        /// The new default is the first copy whose SidDescription == the original default's; First
        /// throws if none matches.
        /// </summary>
        private ToolDeviceToSidSpecificationsMap(ToolDeviceToSidSpecificationsMap other)
        {
            _name = other._name;
            _name.Renamed += NotifyRenamed;

            _sidDescriptionToSidDocumentMaps.CollectionChanged += SidDescriptionToSidDocumentMapsChanged;

            foreach (var description in other._sidDescriptionToSidDocumentMaps)
            {
                _sidDescriptionToSidDocumentMaps.Add(description.ShallowCopy());
            }

            _defaultSidDescriptionToSidDocumentMap = _sidDescriptionToSidDocumentMaps.First(
                description =>
                    description.SidDescription == other._defaultSidDescriptionToSidDocumentMap.SidDescription);
        }

        public ToolDeviceToSidSpecificationsMap ShallowCopy()
        {
            return new ToolDeviceToSidSpecificationsMap(this);
        }

        /// <summary>
        /// Undoes the subscriptions made by the constructors and the deserialization finish
        /// handlers, then drops all external subscribers.
        /// </summary>
        public void Dispose()
        {
            _name.Renamed -= NotifyRenamed;

            _sidDescriptionToSidDocumentMaps.CollectionChanged -= SidDescriptionToSidDocumentMapsChanged;

            foreach (var docMap in _sidDescriptionToSidDocumentMaps)
            {
                RemoveChangeListeners(docMap);
            }

            Renamed = null;
            PropertyChanged = null;
            Changed = null;
            DefaultSpecificationChanged = null;
        }

        /// <summary>
        /// These keys match the ones read by the serialization constructor below.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
            info.AddValue("_sidDescriptionToSidDocumentMaps", _sidDescriptionToSidDocumentMaps);
            info.AddValue("_defaultSidDescriptionToSidDocumentMap", _defaultSidDescriptionToSidDocumentMap);
        }

        /// <summary>
        /// Reads two stored layouts. A single "_sidDescription" entry becomes the only mapping and
        /// the default; otherwise the full collection and default are read. The name may be stored
        /// as a DeviceName or as a plain string.
        /// </summary>
        public ToolDeviceToSidSpecificationsMap(SerializationInfo info, StreamingContext context)
        {
            DocumentSerializationContext documentContext = (DocumentSerializationContext)context.Context;

            if(info.CanGetValue("_name", typeof(DeviceName)))
            {
                _name = (DeviceName)info.GetValue("_name", typeof(DeviceName));
            }
            else
            {
                _name = new DeviceName(info.GetString("_name"));
            }

            if (info.Exists("_sidDescription"))
            {
                _defaultSidDescriptionToSidDocumentMap = new SidDescriptionToSidDocumentMap(_name, info.Get<SidDescription>("_sidDescription"));
                _sidDescriptionToSidDocumentMaps.Add(_defaultSidDescriptionToSidDocumentMap);
            }
            else
            {
                // Replaces the collection created by the field initializer.
                _sidDescriptionToSidDocumentMaps =
                    info.Get<ObservableCollection<SidDescriptionToSidDocumentMap>>(
                        "_sidDescriptionToSidDocumentMaps");
                _defaultSidDescriptionToSidDocumentMap =
                    info.Get<SidDescriptionToSidDocumentMap>("_defaultSidDescriptionToSidDocumentMap");
            }

            _name.Renamed += NotifyRenamed;
            // Listener hookup waits for the whole document to finish deserializing, and happens
            // only when a DocumentSerializationContext is supplied.
            if (documentContext != null)
            {
                documentContext.DeserializationFinished += BinaryDeserializationFinished;
            }
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            // The check keeps the binary path, whose constructor already subscribed Renamed, from
            // subscribing a second time.
            if (context.UsingJsonSerialization())
            {
                _name.Renamed += NotifyRenamed;

                DocumentSerializationContext documentContext = context.GetAdditionalContext<DocumentSerializationContext>();

                if (documentContext != null)
                {
                    documentContext.DeserializationFinished += JsonDeserializationFinished;
                }
            }
        }

        private void JsonDeserializationFinished(DocumentSerializationContext context)
        {
            // We are done serializing/deserializing
            _sidDescriptionToSidDocumentMaps.CollectionChanged += SidDescriptionToSidDocumentMapsChanged;

            // We need to hookup add the listeners.
            foreach (var sidDescriptionToSidDocumentMap in _sidDescriptionToSidDocumentMaps)
            {
                AddChangeListeners(sidDescriptionToSidDocumentMap);
            }
        }

        private void BinaryDeserializationFinished(DocumentSerializationContext context)
        {
            // We are done serializing/deserializing
            _sidDescriptionToSidDocumentMaps.CollectionChanged += SidDescriptionToSidDocumentMapsChanged;

            // We need to hookup add the listeners.
            foreach (var sidDescriptionToSidDocumentMap in _sidDescriptionToSidDocumentMaps)
            {
                AddChangeListeners(sidDescriptionToSidDocumentMap);
            }
        }

        /// <summary>
        /// Swaps this map's name for the first entry in the shared list that Matches it, so maps
        /// share one DeviceName instance. The old name is unsubscribed before the new one is
        /// subscribed, and every mapping is pointed at the new name. If nothing matches, this name
        /// is added so that later maps can adopt it.
        /// </summary>
        public void FixDeviceName(DeviceNamesList deviceNames)
        {
            foreach (var deviceName in deviceNames)
            {
                if (deviceName.Matches(_name))
                {
                    _name.Renamed -= NotifyRenamed;
                    _name = deviceName;
                    _name.Renamed += NotifyRenamed;
                    foreach (var mapping in _sidDescriptionToSidDocumentMaps)
                    {
                        mapping.ReplaceLegacyDeviceName(_name);
                    }
                    return;
                }
            }

            // Otherwise this is a new name so just add it to the device names list
            deviceNames.Add(_name);
        }

        public DeviceName Name
        {
            get { return _name; }
        }

        public SidDescriptionToSidDocumentMap DefaultSidDescriptionToSidDocumentMap
        {
            get
            {
                return _defaultSidDescriptionToSidDocumentMap;
            }
            set
            {
                // No check that the value is in the collection. All three notifications are raised
                // even if the value is unchanged.
                _defaultSidDescriptionToSidDocumentMap = value;

                NotifyPropertyChanged(nameof(DefaultSidDescriptionToSidDocumentMap));
                Changed?.Invoke();
                DefaultSpecificationChanged?.Invoke();
            }
        }

        public ObservableCollection<SidDescriptionToSidDocumentMap> SidDescriptionToSidDocumentMaps
        {
            get { return _sidDescriptionToSidDocumentMaps; }
        }

        /// <summary>
        /// Adding triggers the collection handler, which attaches the listener and raises Changed;
        /// the new map does not become the default.
        /// </summary>
        public SidDescriptionToSidDocumentMap AddSidDocument(ISidDocument sidDocument)
        {
            var map = new SidDescriptionToSidDocumentMap(_name, sidDocument);
            _sidDescriptionToSidDocumentMaps.Add(map);
            return map;
        }

        public bool AllSidsAssigned
        {
            get
            {
                // True for an empty collection.
                return _sidDescriptionToSidDocumentMaps.All(sidDescriptionToSidDocMap => sidDescriptionToSidDocMap.SidDocument != null);
            }
        }

        public void SetSidDocument(SidDescription sidDescription, ISidDocument sidDocument)
        {
            // First throws InvalidOperationException when no mapping has this description;
            // GetSidDocument behaves the same.
            _sidDescriptionToSidDocumentMaps.First(
                sidDescriptionToSidDocMap => sidDescriptionToSidDocMap.SidDescription == sidDescription).SidDocument =
                sidDocument;
        }

        public ISidDocument GetSidDocument(SidDescription sidDescription)
        {
            return
                _sidDescriptionToSidDocumentMaps.First(
                    sidDescriptionToSidDocMap => sidDescriptionToSidDocMap.SidDescription == sidDescription).SidDocument;
        }

        public bool SpecificationSupported(string specName)
        {
            return _sidDescriptionToSidDocumentMaps.Any(sidDescriptionToSidDocMap => sidDescriptionToSidDocMap.SidDescription.SidSpecification.Equals(specName));
        }

        public override string ToString()
        {
            // Example: a name shown as "Dev" with a null default Specification gives "Dev (No
            // SID)".
            return Name?.ToString() + " (" + (_defaultSidDescriptionToSidDocumentMap.Specification == null ? "No SID" : _defaultSidDescriptionToSidDocumentMap.Specification) + ")";
        }

        private void AddChangeListeners(SidDescriptionToSidDocumentMap sidDescriptionToSidDocumentMap)
        {
            sidDescriptionToSidDocumentMap.SpecificationChanged += SidDescriptionToSidDocumentMapSpecificationChanged;
        }

        private void RemoveChangeListeners(SidDescriptionToSidDocumentMap sidDescriptionToSidDocumentMap)
        {
            sidDescriptionToSidDocumentMap.SpecificationChanged -= SidDescriptionToSidDocumentMapSpecificationChanged;
        }

        private void SidDescriptionToSidDocumentMapSpecificationChanged(SidDescriptionToSidDocumentMap changed)
        {
            Changed?.Invoke();
            // Every mapping's change raises Changed; DefaultSpecificationChanged is raised only
            // for the current default.
            if (changed == _defaultSidDescriptionToSidDocumentMap)
            {
                DefaultSpecificationChanged?.Invoke();
            }
        }

        private void SidDescriptionToSidDocumentMapsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Clear raises a Reset event with no OldItems, so this branch does not run for it.
            if (e.OldItems != null)
            {
                // Removing the default makes the first remaining map the default, or none on an
                // emptied list.
                if (e.OldItems.Contains(_defaultSidDescriptionToSidDocumentMap))
                {
                    // The collection is already updated here, so a removed default is never chosen
                    // again. The setter raises its own notifications before the final Changed
                    // below.
                    DefaultSidDescriptionToSidDocumentMap = _sidDescriptionToSidDocumentMaps.FirstOrDefault();
                }

                foreach (SidDescriptionToSidDocumentMap oldItem in e.OldItems)
                {
                    RemoveChangeListeners(oldItem);
                }
            }

            if (e.NewItems != null)
            {
                foreach (SidDescriptionToSidDocumentMap newItem in e.NewItems)
                {
                    AddChangeListeners(newItem);
                }
            }

            Changed?.Invoke();
        }

        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        private void NotifyRenamed(string oldName)
        {
            // Subscribers get the old name, then the general Changed.
            Renamed?.Invoke(this, oldName);
            Changed?.Invoke();
        }
    }
}

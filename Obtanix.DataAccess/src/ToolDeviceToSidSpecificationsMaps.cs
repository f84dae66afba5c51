using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// Map a of a list of tool devices to a list of device applications
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class ToolDeviceToSidSpecificationsMaps : ISerializable, IDescriptorProvider, IDisposable, IList<ToolDeviceToSidSpecificationsMap>
	{
		#region Notification

		/// <summary>
		/// Called when a tool device interface is added
		/// </summary>
		public event Action<ToolDeviceToSidSpecificationsMap> ToolDeviceToSidSpecificationsMapAdded;

		/// <summary>
		/// Called when a tool device interface is removed
		/// </summary>
		public event Action<ToolDeviceToSidSpecificationsMap> ToolDeviceToSidSpecificationsMapRemoved;

		/// <summary>
		/// Called when a tool device interface is renamed
		/// </summary>
		public event Action<ToolDeviceToSidSpecificationsMap, string> ToolDeviceToSidSpecificationsMapRenamed;

		/// <summary>
		/// Called when the properties or owned objects change for a 
		/// tool device interface
		/// </summary>
		public event PropertyChangedEventHandler ToolDeviceToSidSpecificationsMapPropertyChanged;

		/// <summary>
		/// The event that notifies users of a change to the device manifest.
		/// </summary>
		public event Action Changed;

		#endregion

		/// <summary>
		/// The list of mappings between tool devices and their specifications
		/// </summary>
		[JsonProperty(PropertyName = "ToolDeviceToSidSpecificationsMaps")]
		private List<ToolDeviceToSidSpecificationsMap> _toolDeviceToSidSpecificationsMaps =
			new List<ToolDeviceToSidSpecificationsMap>(); 

		/// <summary>
		/// Default constructor
		/// </summary>
		public ToolDeviceToSidSpecificationsMaps(){}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="toolDeviceToSpecificationsMap"> The tool device to device specification map from which the
		/// tool device to device specifications maps will be copied.</param>
		public ToolDeviceToSidSpecificationsMaps(ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap)
		{
			// Add hooks this collection's listeners onto the map. The Added and Changed events
			// also fire, but nothing can be subscribed yet inside a constructor.
			Add(toolDeviceToSpecificationsMap);
		}

		/// <summary>
		/// Dispose the object and the objects it contains
		/// </summary>
		public void Dispose()
		{
			// Listeners are unhooked before each map is disposed, so nothing the map raises while
			// disposing reaches this collection's events.
			foreach(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in _toolDeviceToSidSpecificationsMaps)
			{
				RemoveListeners(toolDeviceToSidSpecificationsMap);
				toolDeviceToSidSpecificationsMap.Dispose();
			}
			_toolDeviceToSidSpecificationsMaps.Clear();
		}

		/// <summary>
		/// Serialize.
		/// </summary>
		/// <param name="info"> The serialization info. </param>
		/// <param name="context"> The streaming context. </param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// This key must match the first key the deserialization constructor looks for.
			info.AddValue("_toolDeviceToSidSpecificationsMaps", _toolDeviceToSidSpecificationsMaps);
		}

		/// <summary>
		/// Deserialzation constructor
		/// </summary>
		public ToolDeviceToSidSpecificationsMaps(SerializationInfo info, StreamingContext context)
		{
			// A null Context casts to null and is handled below. A Context of any other type makes
			// this cast throw InvalidCastException.
			DocumentSerializationContext documentSerializationContext = (DocumentSerializationContext) context.Context;

			// Older documents stored the same list under "_designedDeviceApplications". That key
			// is read only when the current key is absent.
			_toolDeviceToSidSpecificationsMaps = info.Get<List<ToolDeviceToSidSpecificationsMap>>(
				info.Exists("_toolDeviceToSidSpecificationsMaps")
					? "_toolDeviceToSidSpecificationsMaps"
					: "_designedDeviceApplications");

			// Without a document context, listeners are never attached to the deserialized maps.
			if (documentSerializationContext != null)
			{
				// Listeners are attached only once the whole document has been read. During binary
				// deserialization, the maps in the list may not be fully populated when this
				// constructor runs.
				documentSerializationContext.DeserializationFinished += BinaryDeserializationFinished;
			}
		}

		/// <summary>
		/// Called when json deserialization has finished
		/// </summary>
		[OnDeserialized]
		public void Deserialized(StreamingContext context)
		{
			// [OnDeserialized] also runs for binary deserialization. That path already subscribed
			// in the constructor, so the JSON check keeps listeners from being attached twice.
			if(context.UsingJsonSerialization())
			{
				DocumentSerializationContext documentSerializationContext = 
					context.GetAdditionalContext<DocumentSerializationContext>();

				if(documentSerializationContext != null)
				{
					documentSerializationContext.DeserializationFinished += JsonDeserializationFinished;
				}
			}
		}

		/// <summary>
		/// Called once json deserialization is done. This is needed to resolve references to other
		/// parts of the document.
		/// </summary>
		/// <param name="context"> The document serialization context. </param>
		private void JsonDeserializationFinished(DocumentSerializationContext context)
		{
			// Json.NET fills the private list directly, bypassing Add. Listeners therefore have to
			// be attached here.
			foreach(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in _toolDeviceToSidSpecificationsMaps)
			{
				AddListeners(toolDeviceToSidSpecificationsMap);
			}
		}

		/// <summary>
		/// Called once binary deserialization is done. This is needed to resolve references to other
		/// parts of the document.
		/// </summary>
		/// <param name="context"> The document serialization context. </param>
		private void BinaryDeserializationFinished(DocumentSerializationContext context)
		{
			foreach(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in _toolDeviceToSidSpecificationsMaps)
			{
				AddListeners(toolDeviceToSidSpecificationsMap);
			}
		}

		/// <summary>
		/// Indexer that finds the tool device to device specifications map with a given name.
		/// </summary>
		/// <param name="toolDeviceName"> The tool device name. </param>
		/// <returns> The tool device to device specifications map if found.  Null if not found. </returns>
		public ToolDeviceToSidSpecificationsMap this [DeviceName toolDeviceName]
		{
			get
			{
				foreach (ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in 
					_toolDeviceToSidSpecificationsMaps)
				{
					// Returns the first map whose Name equals the argument, in list order. Returns
					// null when the list is empty or nothing matches.
					if(toolDeviceToSidSpecificationsMap.Name.Equals( toolDeviceName))
					{
						return toolDeviceToSidSpecificationsMap;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Indexer that finds the first tool device to device specifications map with a given name. Note this is case insensitive
		/// </summary>
		/// <param name="toolDeviceName"> The tool device name. </param>
		/// <returns> The tool device to device specifications map if found.  Null if not found. </returns>
		public ToolDeviceToSidSpecificationsMap this[string toolDeviceName]
		{
			get
			{
				foreach (ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in 
					_toolDeviceToSidSpecificationsMaps)
				{
					// Uses DeviceName.Matches, not Equals. This lookup can therefore find a map
					// that the DeviceName indexer would not.
					if (toolDeviceToSidSpecificationsMap.Name.Matches( toolDeviceName))
					{
						return toolDeviceToSidSpecificationsMap;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Is the specification with this name supported by any of the tool device
		/// to ?
		/// </summary>
		/// <param name="specName"> The spec name. </param>
		/// <returns> [True] if the spec is supported. </returns>
		public bool SpecificationSupported(string specName)
		{
			// False when there are no maps.
			return _toolDeviceToSidSpecificationsMaps.Any(
				map=>map.SpecificationSupported(specName));
		}

		/// <summary>
		/// Returns true if the device name is present in any of the maps.
		/// </summary>
		/// <param name="deviceName">the DeviceName object we are looking for</param>
		/// <returns></returns>
		public bool ContainsDevice(DeviceName deviceName)
		{
			return _toolDeviceToSidSpecificationsMaps.Any(
				map => map.Name.Equals(deviceName));
		}

		#region IList<DeviceApplicationToolDeviceInterfaces> Members

		/// <summary>
		/// Returns the index of the item. This will check the contained items
		/// </summary>
		/// <param name="item"> The item to look for. </param>
		/// <returns> The index. </returns>
		public int IndexOf(ToolDeviceToSidSpecificationsMap item)
		{
			return _toolDeviceToSidSpecificationsMaps.IndexOf(item);
		}

		/// <summary>
		/// Inserts an item at a given index.
		/// </summary>
		/// <param name="index"> The 0 based index. </param>
		/// <param name="toolDeviceToSidSpecificationsMap"> The item to insert. </param>
		public void Insert(int index, ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap)
		{
			// Like Add, Added and then Changed are raised.
			AddListeners(toolDeviceToSidSpecificationsMap);
			_toolDeviceToSidSpecificationsMaps.Insert(index, toolDeviceToSidSpecificationsMap);
			ToolDeviceToSidSpecificationsMapAdded?.Invoke(toolDeviceToSidSpecificationsMap);
			if(Changed != null)
			{
				Changed();
			}
		}

		/// <summary>
		/// Removes an item at a given index.
		/// </summary>
		/// <param name="index"> The 0 based index to insert the item at. </param>
		public void RemoveAt(int index)
		{
			// Goes through Remove so that listeners are unhooked and the Removed and Changed
			// events fire. An index out of range throws from the underlying List.
			Remove(_toolDeviceToSidSpecificationsMaps[index]);
		}

		/// <summary>
		/// Gets an item at a given index.
		/// </summary>
		/// <param name="index"> The 0 based index. </param>
		/// <returns> The item. </returns>
		ToolDeviceToSidSpecificationsMap IList<ToolDeviceToSidSpecificationsMap>.this[int index]
		{
			// The int argument binds to the public int indexer, not to the string or DeviceName
			// lookups.
			get { return this[index]; }
			set { this[index] = value; }
		}

		/// <summary>
		/// Gets an item at a given index.
		/// </summary>
		/// <param name="index"> The 0 based index. </param>
		/// <returns> The item. </returns>
		public ToolDeviceToSidSpecificationsMap this[int index]
		{
			get
			{
				return _toolDeviceToSidSpecificationsMaps[index];
			}
			set
			{
				// The replaced map leaves as through Remove and the new one comes in as through Add.
				ToolDeviceToSidSpecificationsMap replaced = _toolDeviceToSidSpecificationsMaps[index];
				RemoveListeners(replaced);
				_toolDeviceToSidSpecificationsMaps[index] = value;
				AddListeners(value);
				ToolDeviceToSidSpecificationsMapRemoved?.Invoke(replaced);
				ToolDeviceToSidSpecificationsMapAdded?.Invoke(value);
				Changed?.Invoke();
			}
		}
		#endregion

		#region ICollectionTyped<ToolDeviceToSidSpecificationsMap> Members

		/// <summary>
		/// Adds an item. 
		/// </summary>
		/// <param name="toolDeviceToSidSpecificationsMap"> The item to add. </param>
		public void Add(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap)
		{
			// The item is in the list before any event fires. Handlers of Added and Changed
			// therefore already see it through Count and the indexers.
			_toolDeviceToSidSpecificationsMaps.Add(toolDeviceToSidSpecificationsMap);
			AddListeners(toolDeviceToSidSpecificationsMap);
			if(ToolDeviceToSidSpecificationsMapAdded != null)
			{
				ToolDeviceToSidSpecificationsMapAdded(toolDeviceToSidSpecificationsMap);
			}
			if(Changed != null)
			{
				Changed();
			}
		}

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="toolDeviceToSidSpecificationsMap"> The item to remove. </param>
		public void Remove(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap)
		{
			// Listeners come off first, so the removal itself cannot bubble events from the map
			// back up.
			RemoveListeners(toolDeviceToSidSpecificationsMap);
			_toolDeviceToSidSpecificationsMaps.Remove(toolDeviceToSidSpecificationsMap);
			if(ToolDeviceToSidSpecificationsMapRemoved != null)
			{
				ToolDeviceToSidSpecificationsMapRemoved(toolDeviceToSidSpecificationsMap);
			}
			if(Changed != null)
			{
				Changed();
			}
		}

		/// <summary>
		/// Clears the collection of tool device to device specification maps.
		/// </summary>
		public void Clear()
		{
			foreach (ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in _toolDeviceToSidSpecificationsMaps)
			{
				RemoveListeners(toolDeviceToSidSpecificationsMap);
			}
			_toolDeviceToSidSpecificationsMaps.Clear();
		}

		/// <summary>
		/// Gets the number of items.
		/// </summary>
		public int Count
		{
			get
			{
				return _toolDeviceToSidSpecificationsMaps.Count;
			}
		}

		/// <summary>
		/// Gets whether the collection is read only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion

		#region ISearchableCollectionTyped<ToolDeviceToSidSpecificationsMap> Members

		/// <summary>
		/// Returns whether a given item is contained in the collection.
		/// </summary>
		/// <param name="item"> The item to look for. </param>
		/// <returns> [True] if the item is found. </returns>
		public bool Contains(ToolDeviceToSidSpecificationsMap item)
		{
			return _toolDeviceToSidSpecificationsMaps.Contains(item);
		}

		#endregion

		#region ICollectionTyped<ToolDeviceToSidSpecificationsMap> Members


		/// <summary>
		/// Copies the tool device to device specification maps contained in this object to an array
		/// </summary>
		/// <param name="array"> The array of tool device to device specification maps.  </param>
		/// <param name="arrayIndex"> The starting index.</param>
		public void CopyTo(ToolDeviceToSidSpecificationsMap[] array, int arrayIndex)
		{
			_toolDeviceToSidSpecificationsMaps.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="item"> The item to remove. </param>
		/// <returns> Whether or not the item was in the collection. </returns>
		bool ICollection<ToolDeviceToSidSpecificationsMap>.Remove(ToolDeviceToSidSpecificationsMap item)
		{
			bool contained = _toolDeviceToSidSpecificationsMaps.Contains(item);
			Remove(item);
			return contained;
		}

		#endregion

		#region IEnumerableTyped<ToolDeviceToSidSpecificationsMap> Members

		/// <summary>
		/// Gets the enumerator for the tool device to device specifications map collection. 
		/// </summary>
		/// <returns> The enumerator of tool device to device specifications maps</returns>
		IEnumerator<ToolDeviceToSidSpecificationsMap> IEnumerable<ToolDeviceToSidSpecificationsMap>.GetEnumerator()
		{
			// Both enumerators are List enumerators. Adding or removing maps while enumerating,
			// including from an event handler, throws InvalidOperationException.
			return _toolDeviceToSidSpecificationsMaps.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Gets the enumerator for the tool device to device specifications map collection. 
		/// </summary>
		/// <returns> The enumerator of tool device to device specifications maps</returns>
		public IEnumerator GetEnumerator()
		{
			return _toolDeviceToSidSpecificationsMaps.GetEnumerator();
		}

		#endregion

		#region IDescriptorProvider Members

		/// <summary>
		/// Gets a parameter descriptor that is an object.
		/// </summary>
		/// <param name="toolParameterName"> The tool parameter name. </param>
		/// <returns> The descriptor. </returns>
		public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
		{
			// Maps are searched in list order, then each map's document maps in their order. The
			// first document map that contains the name decides the result, even if its lookup
			// returns null. The search never continues past it.
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.ContainsDescriptor(toolParameterName))
					{
						return specificationDocumentMap.Descriptor(toolParameterName);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a parameter descriptor.
		/// </summary>
		/// <param name="toolParameterName"> The tool parameter name. </param>
		/// <returns> The descriptor. </returns>
		public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
		{
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.ContainsDescriptor(toolParameterName))
					{
						return specificationDocumentMap.ParameterDescriptor(toolParameterName);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Get the lookup table descriptor for named value
		/// </summary>
		/// <param name="toolParameterName"> The tool parameter name. </param>
		/// <returns> The lookup table descriptor which corresponds to the enumeration value. </returns>
		public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
		{
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.ContainsDescriptor(toolParameterName))
					{
						return specificationDocumentMap.LookupTableDescriptor(toolParameterName);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a parameter descriptor that is an array.
		/// </summary>
		/// <param name="toolParameterName"> The tool parameter name. </param>
		/// <returns> The descriptor. </returns>
		public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
		{
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.ContainsDescriptor(toolParameterName))
					{
						return specificationDocumentMap.ArrayDescriptor(toolParameterName);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a parameter descriptor that is an event status.
		/// </summary>
		/// <param name="toolParameterName"> The tool parameter name. </param>
		/// <returns> The descriptor. </returns>
		public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
		{
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.ContainsDescriptor(toolParameterName))
					{
						return specificationDocumentMap.EventStatusDescriptor(toolParameterName);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a parameter descriptor that is a function.
		/// </summary>
		/// <param name="toolParameterName"> The tool parameter name. </param>
		/// <returns> The descriptor. </returns>
		public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
		{
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.ContainsDescriptor(toolParameterName))
					{
						return specificationDocumentMap.FunctionDescriptor(toolParameterName);
					}
				}
			}

			// Older documents did not hierarchically cascade the display names in a function descriptor
			// to the parameter names in their child parameter descriptors.
			// (i.e. display names in child parameter descriptors were in the form of "FuncDispName_ChildParamDispName"
			// and NOT "ChildParamDispName").
			IFunctionDescriptor result = GetAllFunctionDescriptors(toolParameterName).FirstOrDefault(
				d => d.Name.DisplayName.Equals(toolParameterName.ParameterName.DisplayName));
			// This is the fallback for older documents. It finds a function descriptor of the same
			// device whose display name equals the requested display name.
			if (result != null)
			{
				// Rebuilds the name from the matched descriptor's own name, keeping the requested
				// device.
				ToolParameterName sanitizedToolParameterName = 
					new ToolParameterName( 
						toolParameterName.DeviceName, 
						result.Name.Clone() );

				// Retries the direct lookup with the rebuilt name. When that returns null, the
				// method returns null.
				IFunctionDescriptor fDescriptor = FunctionDescriptor( sanitizedToolParameterName );
				if (fDescriptor != null) return fDescriptor;
			}

			return null;
		}

		/// <summary>
		/// Returns all function descriptors for a given device to which this parameter name belongs.
		/// </summary>
		/// <param name="toolParameterName"></param>
		/// <returns></returns>
		private IEnumerable<IFunctionDescriptor> GetAllFunctionDescriptors(ToolParameterName toolParameterName)
		{
			// Gathers function descriptors from every document map of the requested device. Only
			// DeviceName is compared here, never the parameter name.
			List<IFunctionDescriptor> result = new List<IFunctionDescriptor>();
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.DeviceName.Equals(toolParameterName.DeviceName))
					{
						result.AddRange(specificationDocumentMap.GetFunctionDescriptors());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets a parameter descriptor that is a logic manager
		/// </summary>
		/// <param name="toolParameterName"> The tool parameter name.</param>
		/// <returns></returns>
		public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
		{
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.ContainsDescriptor(toolParameterName))
					{
						return specificationDocumentMap.LogicManagerDescriptor(toolParameterName);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a parameter descriptor that is a structure.
		/// </summary>
		/// <param name="toolParameterName"> The tool parameter name.</param>
		/// <returns></returns>
		public StructureParameterDescriptor StructureParameterDescriptor(ToolParameterName toolParameterName)
		{
			foreach (ToolDeviceToSidSpecificationsMap designedDeviceAppMap in _toolDeviceToSidSpecificationsMaps)
			{
				foreach (SidDescriptionToSidDocumentMap specificationDocumentMap in 
					designedDeviceAppMap.SidDescriptionToSidDocumentMaps)
				{
					if (specificationDocumentMap.ContainsDescriptor(toolParameterName))
					{
						return specificationDocumentMap.StructureParameterDescriptor(toolParameterName);
					}
				}
			}
			return null;
		}
		#endregion

		/// <summary>
		/// ToString
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return String.Empty;
		}

		/// <summary>
		/// Adds listeners to the tool and DeviceApplication to propagate events upward
		/// </summary>
		/// <param name="toolDeviceToSidSpecificationsMap"> The tool device interface. </param>
		private void AddListeners(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap)
		{
			// Each call adds another subscription. Calling this twice for the same map makes every
			// event bubble twice, so every AddListeners must be matched by one RemoveListeners.
			toolDeviceToSidSpecificationsMap.Renamed += ToolDeviceToSidSpecificationsMap_Renamed;
			toolDeviceToSidSpecificationsMap.PropertyChanged += ToolDeviceToSidSpecificationsMap_PropertyChanged;
			toolDeviceToSidSpecificationsMap.Changed += ToolDeviceToSidSpecificationsMap_Changed;
		}

		/// <summary>
		/// Called when a <see cref="ToolDeviceToSidSpecificationsMap"/> instance is renamed
		/// </summary>
		/// <param name="map">the thing that changed</param>
		/// <param name="oldName">the old name</param>
		private void ToolDeviceToSidSpecificationsMap_Renamed(ToolDeviceToSidSpecificationsMap map, string oldName)
		{
			if (ToolDeviceToSidSpecificationsMapRenamed != null)
			{
				ToolDeviceToSidSpecificationsMapRenamed(map, oldName);
			}
		}

		/// <summary>
		/// Called when the tool device to device specifications maps changed. Used to
		/// bubble the event up.
		/// </summary>
		private void ToolDeviceToSidSpecificationsMap_Changed()
		{
			if(Changed != null)
			{
				Changed();
			}
		}

		/// <summary>
		/// Called when there is a property changed event on a tool device to device specifications map.
		/// </summary>
		/// <param name="sender"> The sender.</param>
		/// <param name="e"> The arguments. </param>
		private void ToolDeviceToSidSpecificationsMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(ToolDeviceToSidSpecificationsMapPropertyChanged != null)
			{
				ToolDeviceToSidSpecificationsMapPropertyChanged(sender, e);
			}
		}

		/// <summary>
		/// Removes listeners to the tool and DeviceApplication
		/// </summary>
		/// <param name="toolDeviceToSidSpecificationsMap"> The tool device interface. </param>
		private void RemoveListeners(ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap)
		{
			// Removing a handler that was never attached is a no-op.
			toolDeviceToSidSpecificationsMap.Renamed -= ToolDeviceToSidSpecificationsMap_Renamed;
			toolDeviceToSidSpecificationsMap.PropertyChanged -= ToolDeviceToSidSpecificationsMap_PropertyChanged;
			toolDeviceToSidSpecificationsMap.Changed -= ToolDeviceToSidSpecificationsMap_Changed;
		}
	}
}

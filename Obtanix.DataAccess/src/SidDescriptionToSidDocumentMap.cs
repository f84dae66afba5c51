/*
 * Pairs a device name with a description of its specification and application, and optionally a
 * loaded document that supplies the descriptors. JSON (opt-in fields) and ISerializable both
 * persist only the device name and the description; the document is never saved and must be
 * assigned again after loading. Assigning a document refreshes the description when it differs,
 * raising PropertyChanged and SpecificationChanged, and then raises SidAssigned. Every descriptor
 * lookup returns null or false unless the name's device matches this map and a document is
 * present, and then searches the document's eight descriptor collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class SidDescriptionToSidDocumentMap : ISerializable, IDescriptorProvider, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raised with this map whenever SidDescription is set, including when the document setter
		/// replaces it.
		/// </summary>
		public event Action<SidDescriptionToSidDocumentMap> SpecificationChanged;
		/// <summary>
		/// Raised after every effective change of SidDocument, including when it is set to null.
		/// </summary>
		public event Action SidAssigned;

		[JsonProperty(PropertyName = "DeviceName")]
		private DeviceName _deviceName;
		[JsonProperty(PropertyName = "SidDescription")]
		private SidDescription _sidDescription;
		/// <summary>
		/// Not serialized; it stays null after deserialization until the setter assigns it.
		/// </summary>
		private ISidDocument _sidDocument;

		public SidDescriptionToSidDocumentMap(DeviceName deviceName, SidDescription sidDescription)
		{
			_deviceName = deviceName;
			_sidDescription = sidDescription;
		}

		/// <summary>
		/// Builds the description from the document, so the two start out consistent.
		/// </summary>
		public SidDescriptionToSidDocumentMap(DeviceName deviceName, ISidDocument sidDocument)
		{
			_deviceName = deviceName;
			this._sidDescription = new SidDescription(sidDocument.Specification, sidDocument.ApplicationDescription);
			this._sidDocument = sidDocument;
		}

		/// <summary>
		/// Leaves every field null; Json.NET then fills the two JsonProperty fields.
		/// </summary>
		[JsonConstructor]
		public SidDescriptionToSidDocumentMap()
		{
		}

		/// <summary>
		/// Backs ShallowCopy: the description, document and device name references are shared with
		/// the copy, not cloned.
		/// </summary>
		private SidDescriptionToSidDocumentMap(SidDescriptionToSidDocumentMap other)
		{
			this._sidDescription = other._sidDescription;
			this._sidDocument = other._sidDocument;
			this._deviceName = other._deviceName;
		}

		public SidDescriptionToSidDocumentMap ShallowCopy()
		{
			return new SidDescriptionToSidDocumentMap(this);
		}

		/// <summary>
		/// The key names written here must match those read by the serialization constructor below.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_sidDescription", _sidDescription);
			info.AddValue("_deviceName", _deviceName);
		}

		public SidDescriptionToSidDocumentMap(SerializationInfo info, StreamingContext context)
		{
			_sidDescription = info.Get<SidDescription>("_sidDescription");
			_deviceName = info.Get<DeviceName>("_deviceName");
		}

		/// <summary>
		/// Replaces the device name without raising any notification.
		/// </summary>
		internal void ReplaceLegacyDeviceName(DeviceName deviceName)
		{
			_deviceName = deviceName;
		}

		public SidDescription SidDescription
		{
			get
			{
				return _sidDescription;
			}

			// Raises both notifications and SpecificationChanged on every set, even when the new
			// description equals the old one.
			set
			{
				_sidDescription = value;
				NotifyPropertyChanged("SidDescription");
				NotifyPropertyChanged("Specification");
				if (SpecificationChanged != null)
				{
					SpecificationChanged(this);
				}
			}
		}

		public string Specification
		{
			get
			{
				return _sidDescription.SidSpecification;
			}
		}

		public DeviceName DeviceName
		{
			get
			{
				return _deviceName;
			}

		}

		public ISidDocument SidDocument
		{
			get
			{
				return _sidDocument;
			}

			// Reassigning the same reference does nothing. A new non-null document replaces the
			// description only when the document's specification or application description
			// differ. Assigning null keeps the old description but still notifies and raises
			// SidAssigned.
			set
			{
				if (ReferenceEquals(this._sidDocument, value)
					|| (this._sidDocument == null && value == null))
				{
					return;
				}

				this._sidDocument = value;

				if (this._sidDocument != null)
				{
					SidDescription sidDesc = new SidDescription(this._sidDocument.Specification, this._sidDocument.ApplicationDescription);
					if (!this._sidDescription.Equals(sidDesc))
					{
						this.SidDescription = sidDesc;
					}
				}

				NotifyPropertyChanged("SidDocument");
				if (SidAssigned != null)
				{
					SidAssigned();
				}
			}
		}

		/// <summary>
		/// Non-hidden descriptors from all eight collections in a fixed order. Array descriptors
		/// that are a lookup table's output or index array are left out of the array group. That
		/// membership test re-walks every lookup table for each array descriptor.
		/// </summary>
		public IEnumerable<IParameterDescriptor> VisibleParameters
		{
			get
			{
				if (SidDocument == null)
				{
					return new IParameterDescriptor[] { };
				}

				return GetVisibleParameters(SidDocument.ParameterDescriptors, null)
					.Concat(GetVisibleParameters(SidDocument.LookupTableDescriptors, null))
					.Concat(GetVisibleParameters(SidDocument.ArrayDescriptors,
						parameterDescriptor => LookupTableArrayDescriptors().Contains(parameterDescriptor)))
					.Concat(GetVisibleParameters(SidDocument.BitVectorEventDescriptors, null))
					.Concat(GetVisibleParameters(SidDocument.EventStatusDescriptors, null))
					.Concat(GetVisibleParameters(SidDocument.FunctionDescriptors, null))
					.Concat(GetVisibleParameters(SidDocument.LogicManagerDescriptors, null))
					.Concat(GetVisibleParameters(SidDocument.StructureParameterDescriptors, null))
					;

			}
		}

		/// <summary>
		/// For each lookup table, yields its output array descriptor and then each of its index
		/// array descriptors.
		/// </summary>
		IEnumerable<IParameterDescriptor> LookupTableArrayDescriptors()
		{
			foreach (DictionaryEntry entry in this.SidDocument.LookupTableDescriptors)
			{
				yield return ((LookupTableDescriptor)entry.Value).OutputArrayDescriptor;

				foreach (ParameterDescriptor index in ((LookupTableDescriptor)entry.Value).IndexArrayDescriptors)
				{
					yield return index;
				}
			}
		}

		/// <summary>
		/// Copies the function descriptors into a new list, which is empty when no document is
		/// assigned.
		/// </summary>
		public IEnumerable<IFunctionDescriptor> GetFunctionDescriptors()
		{
			var functionDescriptors = new List<IFunctionDescriptor>();
			if (SidDocument == null)
			{
				return functionDescriptors;
			}

			foreach (DictionaryEntry entry in SidDocument.FunctionDescriptors)
			{
				functionDescriptors.Add((IFunctionDescriptor) entry.Value);
			}

			return functionDescriptors;
		}

		/// <summary>
		/// A descriptor is kept when it is not hidden and the exclude predicate, if one is given,
		/// does not match it; non-IParameterDescriptor values are skipped.
		/// </summary>
		IEnumerable<IParameterDescriptor> GetVisibleParameters(IDictionary partialParameterList, Func<IParameterDescriptor,bool> exclude)
		{
			return partialParameterList.Values.OfType<IParameterDescriptor>().Where(descriptor => !descriptor.IsHidden && (exclude == null || !exclude(descriptor)));
		}

		/// <summary>
		/// Check to see if the descriptor exists
		/// </summary>
		public bool ContainsDescriptor(ToolParameterName toolParameterName)
		{
			// False for a null name, a name for another device, a null parameter name or no
			// document. The structure collection is tested with ContainsKey, while the others use
			// IDictionary.Contains.
			if ((toolParameterName == null) || !this._deviceName.Equals(toolParameterName.DeviceName) || toolParameterName.ParameterName == null || this.SidDocument == null)
			{
				return false;
			}

			return this.SidDocument.ParameterDescriptors.Contains(toolParameterName.ParameterName) ||
				this.SidDocument.LookupTableDescriptors.Contains(toolParameterName.ParameterName) ||
				this.SidDocument.ArrayDescriptors.Contains(toolParameterName.ParameterName) ||
				this.SidDocument.BitVectorEventDescriptors.Contains(toolParameterName.ParameterName) ||
				this.SidDocument.EventStatusDescriptors.Contains(toolParameterName.ParameterName) ||
				this.SidDocument.FunctionDescriptors.Contains(toolParameterName.ParameterName) ||
				this.SidDocument.LogicManagerDescriptors.Contains(toolParameterName.ParameterName) ||
			    this.SidDocument.StructureParameterDescriptors.ContainsKey(toolParameterName.ParameterName)
				;
		}

		/// <summary>
		/// Searches the collections in the same order as ContainsDescriptor and returns the first
		/// match, so a name present in two collections resolves to the earlier one.
		/// </summary>
		public IParameterDescriptor Descriptor(ToolParameterName toolParameterName)
		{
			if ((toolParameterName == null) || !this._deviceName.Equals(toolParameterName.DeviceName) || this.SidDocument == null)
			{
				return null;
			}

			if (this.SidDocument.ParameterDescriptors.Contains(toolParameterName.ParameterName))
			{
				return (IParameterDescriptor)this.SidDocument.ParameterDescriptors[toolParameterName.ParameterName];
			}
			if (this.SidDocument.LookupTableDescriptors.Contains(toolParameterName.ParameterName))
			{
				return (IParameterDescriptor)this.SidDocument.LookupTableDescriptors[toolParameterName.ParameterName];
			}
			if (this.SidDocument.ArrayDescriptors.Contains(toolParameterName.ParameterName))
			{
				return (IParameterDescriptor)this.SidDocument.ArrayDescriptors[toolParameterName.ParameterName];
			}
			if (this.SidDocument.BitVectorEventDescriptors.Contains(toolParameterName.ParameterName))
			{
				return (IParameterDescriptor)this.SidDocument.BitVectorEventDescriptors[toolParameterName.ParameterName];
			}
			if (this.SidDocument.EventStatusDescriptors.Contains(toolParameterName.ParameterName))
			{
				return (IParameterDescriptor)this.SidDocument.EventStatusDescriptors[toolParameterName.ParameterName];
			}
			if (this.SidDocument.FunctionDescriptors.Contains(toolParameterName.ParameterName))
			{
				return (IParameterDescriptor)this.SidDocument.FunctionDescriptors[toolParameterName.ParameterName];
			}
			if (this.SidDocument.LogicManagerDescriptors.Contains(toolParameterName.ParameterName))
			{
				return (IParameterDescriptor)this.SidDocument.LogicManagerDescriptors[toolParameterName.ParameterName];
			}
			if (this.SidDocument.StructureParameterDescriptors.ContainsKey(toolParameterName.ParameterName))
			{
				return this.SidDocument.StructureParameterDescriptors[toolParameterName.ParameterName];
			}
			return null;
		}

		/// <summary>
		/// This and the typed lookups below check only their own collection and return null for a
		/// null name, no document, another device or a missing entry.
		/// </summary>
		public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName)
		{
			if (toolParameterName == null || this.SidDocument == null || !this._deviceName.Equals(toolParameterName.DeviceName) || !this.SidDocument.ParameterDescriptors.Contains(toolParameterName.ParameterName))
			{
				return null;
			}
			else
			{
				return (ParameterDescriptor) this.SidDocument.ParameterDescriptors[toolParameterName.ParameterName];
			}
		}

		public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName)
		{
			if (toolParameterName == null || this.SidDocument == null || !this._deviceName.Equals(toolParameterName.DeviceName) || !this.SidDocument.LookupTableDescriptors.Contains(toolParameterName.ParameterName))
			{
				return null;
			}
			else
			{
				return (LookupTableDescriptor) this.SidDocument.LookupTableDescriptors[toolParameterName.ParameterName];
			}
		}

		public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName)
		{
			if (toolParameterName == null || this.SidDocument == null || !this._deviceName.Equals(toolParameterName.DeviceName) || !this.SidDocument.ArrayDescriptors.Contains(toolParameterName.ParameterName))
			{
				return null;
			}
			else
			{
				return (ParameterDescriptor)this.SidDocument.ArrayDescriptors[toolParameterName.ParameterName];
			}
		}

		public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName)
		{
			if (toolParameterName == null || this.SidDocument == null || !this._deviceName.Equals(toolParameterName.DeviceName) || !this.SidDocument.EventStatusDescriptors.Contains(toolParameterName.ParameterName))
			{
				return null;
			}
			else
			{
				return (EventStatusDescriptor)this.SidDocument.EventStatusDescriptors[toolParameterName.ParameterName];
			}
		}

		public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName)
		{
			if (toolParameterName == null || this.SidDocument == null || !this._deviceName.Equals(toolParameterName.DeviceName) || !this.SidDocument.FunctionDescriptors.Contains(toolParameterName.ParameterName))
			{
				return null;
			}
			else
			{
				return (IFunctionDescriptor)this.SidDocument.FunctionDescriptors[toolParameterName.ParameterName];
			}
		}

		public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName)
		{
			if (toolParameterName == null || this.SidDocument == null || !this._deviceName.Equals(toolParameterName.DeviceName) || !this.SidDocument.LogicManagerDescriptors.Contains(toolParameterName.ParameterName))
			{
				return null;
			}
			else
			{
				return (LogicManagerDescriptor)this.SidDocument.LogicManagerDescriptors[toolParameterName.ParameterName];
			}
		}

		public StructureParameterDescriptor StructureParameterDescriptor(ToolParameterName toolParameterName)
		{
			if (toolParameterName == null || this.SidDocument == null || !this._deviceName.Equals(toolParameterName.DeviceName) || !this.SidDocument.StructureParameterDescriptors.ContainsKey(toolParameterName.ParameterName))
			{
				return null;
			}
			else
			{
				return this.SidDocument.StructureParameterDescriptors[toolParameterName.ParameterName];
			}
		}

		/// <summary>
		/// Raised only when a handler is attached.
		/// </summary>
		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

	}
}

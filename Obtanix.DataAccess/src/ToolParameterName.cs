using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
	/// <summary>
	/// Object that holds a unique tool parameter name
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class ToolParameterName : ISerializable, IDeserializationCallback
	{
		// ReSharper disable RedundantDefaultFieldInitializer
		/// <summary>
		/// Mapping containing device specification mapping. Used for deserialization.
		/// </summary>
		private ToolDeviceToSidSpecificationsMap _serializedDeviceApplication = null;

		/// <summary>
		/// The device name.
		/// </summary>
		[JsonProperty(PropertyName = "DeviceName")]
		private DeviceName _deviceName = null;
		
		/// <summary>
		/// The parameter name.
		/// </summary>
		[JsonProperty(PropertyName = "ParameterName")]
		private ParameterName _parameterName = null;

		/// <summary>
		/// Holds all of the device names (keys) of all device to tool application
		/// mappings. i.e. any device that has its parameters cataloged under 
		/// tool applications
		/// </summary>
		private DeviceNamesList _deviceNames = null;
		// ReSharper restore RedundantDefaultFieldInitializer

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="deviceParamName"> The basics. </param>
		public ToolParameterName(ToolParameterName deviceParamName)
		{
			// The DeviceName and the DeviceNames list are shared with the source object. Only the
			// ParameterName is rebuilt through its own constructor.
			_deviceName = deviceParamName._deviceName;
			_parameterName = new ParameterName(deviceParamName._parameterName);
			_deviceNames = deviceParamName.DeviceNames;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		[JsonConstructor]
		public ToolParameterName()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parameterName"> The parameter name. </param>
		public ToolParameterName(string parameterName) : this( null, new ParameterName( parameterName ) )
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="deviceName"> The device name.</param>
		/// <param name="parameterName"> The parameter name. </param>
		public ToolParameterName( DeviceName deviceName, ParameterName parameterName )
		{
			// This constructor leaves DeviceNames null.
			_deviceName = deviceName;
			_parameterName = parameterName;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ToolParameterName(DeviceName deviceName, ParameterName parameterName, 
			ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
		{
			_deviceName = deviceName;
			_parameterName = parameterName;
			// Holds each map's Name in collection order. The list stays empty when no maps are
			// passed.
			_deviceNames = new DeviceNamesList();

			if (toolDeviceToSidSpecificationsMaps != null)
			{
				foreach (ToolDeviceToSidSpecificationsMap deviceApplication in toolDeviceToSidSpecificationsMaps)
				{
					_deviceNames.Add(deviceApplication.Name);
				}
			}
		}

		/// <summary>
		/// Creates a tool parameter name from an escaped string that contains both the device information
		/// and parameter information. This is called when it is assumed that the first part of the complete 
		/// name is the device name.
		/// </summary>
		/// <param name="deviceAndParameterName"> The complete escaped string containing the device name 
		/// and then the parameter name. </param>
		/// <param name="toolDeviceToSidSpecificationsMapsProvider"> The provider of a list of 
		/// tool device to sid specification maps. Generally this is the device manifest. </param>
		/// <returns> The ToolParameterName object </returns>
		public static ToolParameterName CreateToolParameterName(string deviceAndParameterName, 
			IToolDeviceToSidSpecificationsMapsProvider toolDeviceToSidSpecificationsMapsProvider )
		{
			// The first segment is the device name and the remaining segments are rejoined as the
			// parameter name. For example, three segments D, P1, P2 give device D and the
			// parameter formed from P1 and P2.
			List<String> keys = new List<String>(ParameterName.UnconcatinateWithDelimiter(deviceAndParameterName));
			// Precondition: the first segment must name a known device. A null result from the
			// string indexer makes deviceApplication.Name throw below.
			ToolDeviceToSidSpecificationsMap deviceApplication =
				toolDeviceToSidSpecificationsMapsProvider.ToolDeviceToSidSpecificationsMaps[keys[0]];

			keys.Remove(keys[0]);

			string name = ParameterName.ConcatinateWithDelimiter(keys.ToArray());

			ToolParameterName toolParameterName =
				new ToolParameterName(deviceApplication.Name, new ParameterName(name),
					toolDeviceToSidSpecificationsMapsProvider.ToolDeviceToSidSpecificationsMaps);

			return toolParameterName;
		}

		#region ISerializable Members

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		/// <param name="info"> The serialization info. </param>
		/// <param name="context"> The streaming context. </param>
		protected ToolParameterName(SerializationInfo info, StreamingContext context)
		{
			// Newer documents store the device name directly. DeviceNames then holds only that one
			// name.
			if (info.Exists("_deviceName"))
			{
				_deviceName = (DeviceName)info.GetValue("_deviceName", typeof(DeviceName));

				_deviceNames = new DeviceNamesList() { _deviceName };
			}
			else if (_deviceName == null)
			{
				// Older documents stored the whole map instead. Its Name is read in
				// OnDeserialization, because the map may not be fully populated while this
				// constructor runs.
				_serializedDeviceApplication =
					(ToolDeviceToSidSpecificationsMap)info.GetValue("_designedDeviceApplication",
						typeof(ToolDeviceToSidSpecificationsMap));
			}

			// In the older layout, the parameter name's fields sit in this same SerializationInfo.
			// They are read through ParameterName's deserialization constructor.
			if (info.Exists("_parameterName"))
				_parameterName = (ParameterName)info.GetValue("_parameterName", typeof(ParameterName));
			else
				_parameterName = new ParameterName(info, context);
		}

		/// <summary>
		/// Serialize.
		/// </summary>
		/// <param name="info"> The serialization info. </param>
		/// <param name="context"> The streaming context. </param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_deviceName", _deviceName);
			info.AddValue("_parameterName", _parameterName);
		}

		#endregion

		#region IDeserializationCallback Members

		/// <summary>
		/// Deserialization Callback - Unmarshalling
		/// </summary>
		/// <param name="sender"> The sender of the event. </param>
		public void OnDeserialization(object sender)
		{
			// Resolves the device name once the object graph is complete, then drops the reference
			// to the map.
			if(_serializedDeviceApplication != null)
			{
				_deviceName = _serializedDeviceApplication.Name;
				_serializedDeviceApplication = null;
			}
		}

		#endregion

		/// <summary>
		/// Gets/sets the device name. This is presentation dependent so it is hidden.
		/// </summary>
		[Browsable(false)]
		public DeviceName DeviceName
		{
			get { return _deviceName; }
			set { _deviceName = value; }
		}

		/// <summary>
		/// Gets the device name list. This is presentation dependent so it is hidden.
		/// </summary>
		[Browsable(false)]
		public DeviceNamesList DeviceNames
		{
			get { return _deviceNames; }
		}

		/// <summary>
		/// Gets/sets the parameter name. This does not contain information about the device.
		/// This is presentation dependent so it is hidden.
		/// </summary>
		[Browsable(false)]
		public ParameterName ParameterName
		{
			get { return _parameterName; }
			set { _parameterName = value; }
		}

		/// <summary>
		/// Gets the escaped name containing device AND parameter information.
		/// </summary>
		public string EscapedName
		{
			get
			{
				// Requires a non-null DeviceName; otherwise DeviceName.ToString() throws.
				return ParameterName.ConcatinateWithDelimiter( 
					DeviceName.ToString(),
				ParameterName.EscapedName );
			}
		}

		/// <summary>
		/// Default name of the parameter
		/// </summary>
		public string DefaultName
		{
			get
			{
				// device name might be "null" at this point meaning that concatenating the device name
				// with the parameter name would result in an invalid value.
				if (_deviceName != null && !String.IsNullOrEmpty(_deviceName.DefaultName))
				{
					return ParameterName.ConcatinateWithDelimiter( 
						_deviceName.DefaultName,
						_parameterName.DisplayName );
				}
				return _parameterName.DisplayName;
			}
		}

		/// <summary>
		/// Gets the default name and ToString function - Device Name + Delimiter + Parameter name
		/// this is to display in the parameter.
		/// </summary>
		/// <returns> The default name. </returns>
		public override string ToString()
		{
			return DefaultName;
		}

		/// <summary>
		/// Overrides equals
		/// </summary>
		/// <param name="obj"> The object to test against. </param>
		/// <returns> Whether or not the objects are the same </returns>
		public override bool Equals( object obj )
		{
			ToolParameterName other = obj as ToolParameterName;
			if (other == null)
			{
				return false;
			}

			// Two null device names compare equal. A null on only one side makes the names
			// unequal.
			if(_deviceName == null)
			{
				if(other._deviceName != null)
				{
					return false;
				}
			}
			else
			{
				if (other._deviceName == null)
				{
					return false;
				}
				if(!_deviceName.Equals(other._deviceName))
				{
					return false;
				}
			}

			if (_parameterName == null)
			{
				if(other._parameterName != null)
				{
					return false;
				}
			}
			else
			{
				if(other._parameterName == null)
				{
					return false;
				}
				if(!_parameterName.Equals(other._parameterName))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns> The hash code. </returns>
		public override int GetHashCode()
		{
			// Only the parameter display name feeds the hash, so names that differ only by device
			// collide. Throws if the parameter name is null.
			return _parameterName.DisplayName.GetHashCode();
		}

		#region Statics

		/// <summary>
		/// The null parameter name.
		/// </summary>
		public static ToolParameterName NullToolParameterName = new ToolParameterName( null, ParameterName.NullParameterName );
		#endregion
	}
}

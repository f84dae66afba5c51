using System;
using System.Collections;
using System.Collections.Generic;

namespace Obtanix.DataAccess.Serialization
{
	/// <summary>
	/// Context object passed into serialization/deserialization. Used for maintaining
	/// state between nested serialization/deserialization calls.
	/// </summary>
	public class DocumentSerializationContext : IServiceProvider, IDisposable
	{
		private IServiceProvider _serviceProvider = null;

		/// <summary>
		/// Notification that binary deserialzation has finished.
		/// </summary>
		public event Action<DocumentSerializationContext> DeserializationFinished;

		#region Schema version
		/// <summary>
		/// The property that holds the schema version of the document.
		/// </summary>
		public int Version
		{
			// Stays 0 when the default constructor is used.
			get;
		}
		#endregion

		/// <summary>
		/// Stores information between nested deserialization/serialization calls.
		/// </summary>
		private readonly Dictionary<Tuple<object, string>, object> _objects =
			new Dictionary<Tuple<object, string>, object>();

		/// <summary>
		/// Constructor with the schema version
		/// </summary>
		/// <param name="version"> The schema version </param>
		public DocumentSerializationContext(int version)
		{
			Version = version;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public DocumentSerializationContext()
		{
		}

		/// <summary>
		/// Dispose our stuff.
		/// </summary>
		public virtual void Dispose()
		{
			_serviceProvider = null;
			_objects.Clear();

			// Clearing subscribers means the context no longer holds references to deserialized
			// objects.
			DeserializationFinished = null;
		}

		/// <summary>
		/// Calls the deserialization finished action if it is going to be called. This object will only be 
		/// signaled once or not at all. This is needed for deserializing the device information when
		/// performing a copy and replace during binary deserialization.
		/// </summary>
		public void SignalDeserializationFinished()
		{
			// The handler list is cleared after one raise, so handlers subscribed during the call
			// are dropped. All subscriptions must be made before signaling.
			if (DeserializationFinished != null)
			{
				DeserializationFinished(this);
				// Do not delete this line: the signal is raised a single time only
				// and will not happen a second time.
				DeserializationFinished = null;
			}
		}

		/// <summary>
		/// Adds temporary objects with the options of removing them later without
		/// knowing the context.
		/// </summary>
		/// <param name="value"> The object to store. </param>
		/// <param name="context"> The context, typically something where it would
		/// cause issues to store it </param>
		/// <param name="name"> The name that is needed to retrieve it later,
		/// typically the property key during the serialization, i.e Field1 </param>
		public void StoreTemporary(object value, object context, string name)
		{
			// Dictionary.Add throws ArgumentException when the same context and name pair is
			// stored twice.
			_objects.Add(Tuple.Create(context, name), value);
		}

		/// <summary>
		/// Retrieves an object without removing it
		/// </summary>
		/// <param name="context"> The context, typically something where it would
		/// cause issues to store it </param>
		/// <param name="name"> The name that is needed to retrieve it later,
		/// typically the property key during the serialization, i.e Field1 </param>
		/// <returns> The requested value or null </returns>
		public object RetrieveTemporary(object context, string name)
		{
			object temporary;
			// A null result means either no entry or a stored null; the two cannot be told apart.
			if (_objects.TryGetValue(Tuple.Create(context, name), out temporary))
			{
				return temporary;
			}
		
			return null;
		}

		/// <summary>
		/// Removes the temporary object without knowing the context.
		/// </summary>
		/// <param name="context"> The context, typically something where it would
		/// cause issues to store it </param>
		/// <param name="name"> The name that is needed to retrieve it later,
		/// typically the property key during the serialization, i.e Field1 </param>
		/// <returns> The temporarily stored object </returns>
		public T RemoveTemporary<T>(object context, string name) where T : class
		{
			Tuple<object, string> key = Tuple.Create(context, name);
			object temporary;
			if (_objects.TryGetValue(key, out temporary))
			{
				_objects.Remove(key);

				// The entry is removed even when the value is not a T. In that case the caller
				// gets null.
				return temporary as T;
			}

			return default(T);
		}

		private string GetCaseSensitiveString(string nonCaseSensitiveString, ICollection keys)
		{
			foreach (string key in keys)
			{
				if (key.ToLower().Equals(nonCaseSensitiveString))
				{
					return key;
				}
			}
			return nonCaseSensitiveString;
		}

		/// <summary>
		/// Sets the demand service provider.
		/// </summary>
		/// <param name="serviceProvider"> The demand service provider. </param>
		public void SetServiceProvider(IServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;
		}

		/// <summary>
		/// Gets the service requested by the service type.
		/// </summary>
		/// <param name="serviceType"> The requested service. </param>
		/// <returns> The service. </returns>
		public object GetService(Type serviceType)
		{
			// Null whenever no provider has been set, and again after Dispose.
			if (_serviceProvider == null)
			{
				return null;
			}

			return _serviceProvider.GetService(serviceType);
		}
	}
}

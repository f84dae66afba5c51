/*
 * A polling group that polls nothing: adds, removes and clears are ignored, and the update rate
 * always reads zero.
 */
namespace Obtanix.DataAccess
{
	public class NullParameterPollingGroup : IParameterPollingGroup
	{
		/// <summary>
		/// A shared instance, also handed out by NullParameterPollingGroupProvider.
		/// </summary>
		public static NullParameterPollingGroup Singleton = new NullParameterPollingGroup();
		private bool _enabled;

		public NullParameterPollingGroup()
		{
		}

		public void Dispose()
		{

		}

		/// <summary>
		/// Keeps whatever value is set, although nothing here reads it.
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public void Add(IUpdateValue parameter, object user)
		{
		}

		public void Remove(IUpdateValue parameter, object user)
		{
		}

		public void Add(IBasicParameter parameter, ReadValueFinishedDelegate finished, object user)
		{

		}

		public void Clear()
		{

		}

		public int UpdateRate
		{
			get { return 0; }
			set { }
		}

		public void CommunicationStatusChanged(ISession session, bool isConnected)
		{

		}
	}
}

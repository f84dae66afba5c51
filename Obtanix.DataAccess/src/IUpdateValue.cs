/*
 * A value that can be refreshed on demand, with or without an int priority. It notifies listeners
 * when refreshed and keeps a settable timestamp of the last update.
 */
using System;

namespace Obtanix.DataAccess
{
    public interface IUpdateValue
    {
        event Action<IUpdateValue> ValueUpdated;
        /// <summary>
        /// Offers a second way to subscribe besides the ValueUpdated event, taking the same kind of
        /// handler.
        /// </summary>
        void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated);

        void UpdateValue();
        void UpdateValue(int priority);

        ISession Session { get; set; }
        DateTime ValueUpdatedTime { get; set; }
    }
}

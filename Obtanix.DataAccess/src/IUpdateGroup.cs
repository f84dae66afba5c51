/*
 * Groups values that are refreshed together at a settable priority. Members are added and removed
 * per user, and UpdateParameters refreshes them.
 */
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    public interface IUpdateGroup
    {
        int Priority { get; set; }
        void Add(IUpdateValue parameter, object user);
        void Remove(IUpdateValue parameter, object user);
        void Clear();
        bool IsEmpty { get; }
        void UpdateParameters();
        /// <summary>
        /// Returns a List, so callers get a mutable collection of the members.
        /// </summary>
        List<IUpdateValue> Parameters { get; }
    }
}

/*
 * Sets update priorities for polling and defines a disposable group of values polled together at a
 * settable update rate. Values can be added and removed per user, and the group can be enabled or
 * disabled.
 */
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Lower numbers mean higher priority: Highest is 1, Low is 1000. Browsable(false) hides
    /// Highest and High from property grids.
    /// </summary>
    public enum Priority: int
    {
        [System.ComponentModel.Browsable(false)]
        Highest = 1,

        [System.ComponentModel.Browsable(false)]
        High = 50,

        Default = 250,

        Low = 1000,
    }

    public interface IParameterPollingGroup: System.IDisposable
    {
        bool Enabled { get; set; }
        void Add(IUpdateValue parameter, object user);
        void Remove(IUpdateValue parameter, object user);
        void Clear();
        int UpdateRate { get; set; }
    }
}

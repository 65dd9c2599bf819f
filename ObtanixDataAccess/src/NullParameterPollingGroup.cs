namespace Obtanix.DataAccess
{
    /// <summary>
    /// A polling group that polls nothing, for views that show values without a device to poll
    /// (settings files, buffered edits). Its state can still be set and read.
    /// </summary>
    public sealed class NullParameterPollingGroup : IParameterPollingGroup
    {
        public static readonly NullParameterPollingGroup Singleton = new NullParameterPollingGroup();

        private NullParameterPollingGroup()
        {
        }

        public bool Enabled { get; set; }

        public int UpdateRate { get; set; }

        public void Add(IUpdateValue parameter, object user)
        {
        }

        public void Remove(IUpdateValue parameter, object user)
        {
        }

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Obtanix.Sid
{
    /// <summary>
    /// How a parameter may be used. The SID file names the member in a DataItem's Access
    /// attribute; the Hidden kinds keep a parameter off the user's lists. The members after
    /// DeviceOnlyHiddenWrite are the SID builder's. None and ReadOnly are one value: a
    /// parameter that cannot be written.
    /// </summary>
    public enum AccessType
    {
        [System.ComponentModel.Browsable(false)] // offered once, as ReadOnly
        None,
        ReadOnly = None,
        ReadWrite,
        HiddenRead,
        HiddenWrite,
        DeviceOnlyWrite,
        DeviceOnlyHiddenWrite,
        WriteOnly,
        HiddenReadOnly,
        DetachedReadWrite,
        Invoke,
        WRITE,
        NotSpecified,
        MonitorReadOnly,
        MonitorReadWrite,
        TuneableReadOnly,
        TuneableReadWrite,
        VariableReadWrite,
        CalibrationReadWrite,
    }
}

/*
 * Defines how a value read from a device session is refreshed at a given priority, announced
 * through ValueUpdated and stamped with the time of its update.
 */
using System;
using System.ComponentModel;

namespace Obtanix.DataAccess
{
    public delegate void MessageExchangedFinishedDelegate( IMessageExchange sender, Obtanix.Utility.DataStream dataStream );

    /// <summary>
    /// Connected is zero, so it means no problem bits are set. The other states are single bits
    /// that combine, e.g. Disconnected | ValueUnavailable gives 0x11. The alias block maps each
    /// chart name onto one of these bits.
    /// </summary>
    [Flags]
    public enum ParameterStatus
    {
        Connected               = 0x00,
        Disconnected            = 0x01,
        ParameterNotFound       = 0x02,
        NotReadAuthorized       = 0x04,
        NotWriteAuthorized      = 0x08,
        ValueUnavailable        = 0x10,
        ParameterIncompatible   = 0x20,
        WriteInProgress         = 0x40,

        // The names the plotted values (the XY chart's data points) give the same states.
        None                    = Connected,
        Normal                  = Connected,
        Ok                      = Connected,
        Initializing            = ValueUnavailable,
        Unknown                 = Disconnected,
        Error                   = ParameterNotFound,
        NotSupported            = ParameterIncompatible,
        ReadError               = NotReadAuthorized,
        WriteError              = NotWriteAuthorized
    }

    /// <summary>
    /// Highest has the smallest number (1) and Low the largest (1000). Browsable(false) hides
    /// Highest and High from property grids.
    /// </summary>
    public enum Priority
    {
        [Browsable( false )]
        Highest = 1,
        [Browsable( false )]
        High    = 50,
        Default = 250,
        Low     = 1000
    }

    public interface IUpdateValue 
    {
        void SubscribeValueUpdatedNoImmediateCallback( Action<IUpdateValue> valueUpdated );
        void UpdateValue();
        /// <summary>
        /// The int can be a Priority member cast to int, e.g. 250 for Default.
        /// </summary>
        void UpdateValue( int priority );
        ISession Session { get; set; }
        event Action<IUpdateValue> ValueUpdated;
        DateTime ValueUpdatedTime { get; set; }
    }
}

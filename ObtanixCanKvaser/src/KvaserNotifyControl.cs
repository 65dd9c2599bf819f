using System;
using System.Threading;
using System.Windows.Forms;

namespace Obtanix.Can.Kvaser
{
    internal class KvaserNotifyControl : Control
    {
        public delegate void KvaserNotifyHandler(KvaserNotifyControl sender, int handle);
        public event KvaserNotifyHandler MessageReceived;

        // Object to lock on.
        private object _synchObject = new object();

        // Time stamp of last message received - in DateTime ticks
        private Int64 _messageReceivedTimeStamp;

        public KvaserNotifyControl()
        {
            // Seeding with the construction time means readers get the creation time, not zero,
            // until the first message arrives.
            _messageReceivedTimeStamp = System.DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Captures the windows messages and processes them.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            // Intercept the message we want to process.
            if (msg.Msg == KvaserNotification.NotifyMessage)
            {
                // wParam is what handlers receive as the channel handle.
                int wParam = (int)msg.WParam;
                int lParam = (int)msg.LParam;
                // Only the low 16 bits of lParam hold the flags tested below; the upper half is
                // ignored.
                int lParamFlags = (lParam & 0xFFFF);

                // Only look at events we're interested in.
                if ((lParamFlags & 0x7D00) != 0)
                {
                    try
                    {
                        // Obtain _synchObject lock while updating last message received time.
                        Monitor.Enter(this._synchObject);
                        // UTC ticks stay comparable with DateTime.UtcNow.Ticks across
                        // daylight-saving changes; one tick is 100 ns.
                        _messageReceivedTimeStamp = System.DateTime.UtcNow.Ticks;
                    }
                    finally
                    {
                        Monitor.Exit(this._synchObject);
                    }

                    // Handlers run on the window's thread after the lock is released, so a slow
                    // handler does not block timestamp readers.
                    if (this.MessageReceived != null)
                    {
                        this.MessageReceived(this, wParam);
                    }
                }
            }
            // Pass along messages.
            base.WndProc(ref msg);
        }

        /// <summary>
        /// Returns _messageReceivedTimeStamp that is updated everytime a message is received.
        /// </summary>
        public Int64 MessageReceivedTimeStamp
        {
            get 
            {
                Int64 returnValue;

                // The lock keeps the 64-bit read atomic; in a 32-bit process an unlocked read
                // could see half of a concurrent write.
                try
                {
                    // Obtain _synchObject lock while reading last message received time.
                    Monitor.Enter(this._synchObject);
                    returnValue = _messageReceivedTimeStamp;
                }
                finally
                {
                    Monitor.Exit(this._synchObject);
                }

                return returnValue;
            }
        }
    }
}

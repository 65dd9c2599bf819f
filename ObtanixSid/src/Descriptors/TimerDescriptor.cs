using System;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A device timer: an unsigned count, 32 bits unless the Timer element gives a Size.
    /// </summary>
    [Serializable]
    public class TimerDescriptor : IntegerDescriptor
    {
        public TimerDescriptor(XmlNode timerNode)
            : base(timerNode.Attributes["Size"] == null ? 32 : XmlConvert.ToInt32(timerNode.Attributes["Size"].Value), false)
        {
        }

        protected override byte ServlinkTypeId => 66;

        public override string ToString() => "Timer" + Size;
    }
}

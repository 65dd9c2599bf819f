using System;

namespace Obtanix.Sid
{
    /// <summary>
    /// What a tool keeps of a SID it was designed with: its specification and description.
    /// </summary>
    [Serializable]
    public class SidDescription
    {
        public SidDescription(string sidSpecification, string applicationDescription)
        {
            SidSpecification = sidSpecification;
            ApplicationDescription = applicationDescription;
        }

        public string SidSpecification { get; private set; }

        public string ApplicationDescription { get; private set; }
    }
}

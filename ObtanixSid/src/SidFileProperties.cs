namespace Obtanix.Sid
{
    /// <summary>
    /// The header of one SID file that a provider offers, shown when a SID is chosen.
    /// </summary>
    public class SidFileProperties
    {
        public ApplicationIdentifier Identifier { get; set; }
        public string Specification { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string FileName { get; set; }
    }
}

namespace LorlaVex
{
    /// <summary>
    /// An online address range, Start to End inclusive, and what to add to move it offline.
    /// </summary>
    class OnlineToOfflineAddressOffset
    {
        public uint Start { get; set; }

        public uint End { get; set; }

        public int Offset { get; set; }
    }
}

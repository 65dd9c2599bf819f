namespace Obtanix.Automation
{
    /// <summary>
    /// How far an application load has come: what it is doing, and the bytes written of the
    /// total to write.
    /// </summary>
    public class Progress
    {
        public string Message { get; set; }

        public int Count { get; set; }

        public int TotalCount { get; set; }

        public override string ToString()
        {
            return TotalCount > 0 ? string.Format("{0} ({1}/{2})", Message, Count, TotalCount) : Message;
        }
    }
}

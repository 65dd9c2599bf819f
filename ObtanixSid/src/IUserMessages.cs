namespace Obtanix.Sid
{
    /// <summary>
    /// Collects the errors and warnings found while checking a specification, for the user to read.
    /// </summary>
    public interface IUserMessages
    {
        void AddError(string message);
        void AddWarning(string message);
        bool ContainsMessages { get; }
        int ErrorCount { get; }
    }
}

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The user's response choices to the SecurityLogInDialog
    /// </summary>
    public enum UserSelection
    {
        /// <summary>
        /// The three answers a user can give in the login dialog.
        /// </summary>
        Yes,
        No,
        Cancel,
    }
}

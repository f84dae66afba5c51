namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Where a conversion library tells the user what it did and what went wrong.
    /// </summary>
    public interface IUserMessages
    {
        void AddError(string error);
        void AddWarning(string warning);
        void AddInformation(string information);
        void ClearMessages();
        void RemoveMessage(string message);
    }
}

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Provides a set of defalut delegates for the SaveValues methods of ICpAppAccess and ICpAppAccessAlternate.
    /// </summary>
    public class SaveValuesDefault
    {
        /// <summary>
        /// The message to display if save values is disabled.
        /// </summary>
        public const string DisabledMessage = "The device is not permitting the execution of the Save Values command.";
     }

}

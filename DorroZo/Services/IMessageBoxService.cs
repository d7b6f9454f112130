/*
 * Declares a message box service together with enums for its button sets, results and icons.
 */
namespace DorroZo.Services
{
    public interface IMessageBoxService
    {
        /// <summary>
        /// The extra info and hyperlink arguments are optional and default to null.
        /// </summary>
        MessageBoxValue ShowMessage(string message, string caption, MessageBoxType messageType, MessageBoxImage image, string moreInfo = null, string hyperLinkAddress = null, string hyperLinkText = null);
    }

    public enum MessageBoxType
    {
        /// <summary>
        /// Values are explicit and skip 2.
        /// </summary>
        OK = 0,
        OkCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageBoxValue
    {
        /// <summary>
        /// Results are explicit, with a gap between 2 and 6.
        /// </summary>
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public enum MessageBoxImage
    {
        Information,
        Question,
        Error,
        OK,
        Alert,
        Default
    }
}

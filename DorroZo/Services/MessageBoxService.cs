/*
 * Implements IMessageBoxService by creating a new WPFMessageBox for each call and returning the
 * value its Show method reports.
 */
using LabTech.Extensions;
using LabTech.Interfaces;
using System.Windows;
using DorroZo.Core;
using DorroZo.Dashboard.Clients;
using DorroZo.Dashboard.Computers;
using DorroZo.Services.Views;
using Global = DorroZo.Core.Global;
using System.Windows.Threading;

namespace DorroZo.Services
{
    public class MessageBoxService : IMessageBoxService
    {
        public MessageBoxValue ShowMessage(string message, string caption, MessageBoxType messageType, MessageBoxImage image, string moreInfo = null, string hyperLinkAddress = null, string hyperLinkText = null)
        {
            WPFMessageBox messageBox = new WPFMessageBox();
            // Show takes the caption before the message, the reverse of ShowMessage's order, so
            // the two are swapped when passed on.
            return messageBox.Show(caption, message, messageType, image, moreInfo, hyperLinkAddress, hyperLinkText);
        }
    }
}

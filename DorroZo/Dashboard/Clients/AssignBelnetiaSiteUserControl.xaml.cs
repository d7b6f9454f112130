/*
 * Hosts a dialog whose constructor passes the selected clients and two callbacks to the
 * XAML-supplied data context. The data context later calls SaveDialog or CloseDialog, which raise
 * whatever public handlers the caller assigned. Keycode typing is limited to letters, digits and
 * hyphens, up to a fixed length that excludes hyphens.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorroZo.Dashboard.Clients.DataContext;
using DorroZo.Core;

namespace DorroZo.Dashboard.Clients
{
    /// <summary>
    /// Interaction logic for AssignBelnetiaSiteUserControl.xaml
    /// </summary>
    public partial class AssignBelnetiaSiteUserControl : UserControl
    {
        /// <summary>
        /// Counts only non-hyphen characters, so the box can hold 20 characters plus any number of
        /// hyphens.
        /// </summary>
        private const int MaximumKeycodeLength = 20;

        /// <summary>
        /// Left null unless the caller sets it; the null-conditional invoke then does nothing.
        /// </summary>
        public RoutedEventHandler SaveEventHandler;
        public RoutedEventHandler CancelEventHandler;

        public AssignBelnetiaSiteUserControl(IList<DashboardClientClient> selectedClients)
        {
            InitializeComponent();

            // Relies on the XAML declaring AssignBelnetiaSiteDataContext as the DataContext before
            // InitializeComponent returns.
            AssignBelnetiaSiteDataContext assignBelnetiaSiteDataContext = (AssignBelnetiaSiteDataContext)DataContext;
            assignBelnetiaSiteDataContext.SelectedClients = selectedClients;
            assignBelnetiaSiteDataContext.CloseDialogAction = CloseDialog;
            assignBelnetiaSiteDataContext.SaveDialogAction = SaveDialog;
        }

        private void SaveDialog()
        {
            SaveEventHandler?.Invoke(this, new RoutedEventArgs());
        }

        public void CloseDialog()
        {
            CancelEventHandler?.Invoke(this, new RoutedEventArgs());
        }

        private void ManuelOverrideSiteKeycodeTextbox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                TextBox keycodeTextBox = (sender as TextBox);
                // "AB-CD" counts as 4; at 20, every further character is blocked, hyphens
                // included.
                e.Handled = keycodeTextBox.Text.Replace("-", "").Length >= MaximumKeycodeLength;
                if (e.Handled)
                    return;

                // Convert.ToChar throws unless e.Text is exactly one character; the catch logs it
                // and the input is not blocked.
                e.Handled = !Char.IsLetterOrDigit(Convert.ToChar(e.Text)) && e.Text != "-";
            }
            catch (Exception exception)
            {
                Global.Instance.Logger.Error(exception, null);
            }
        }
    }
}

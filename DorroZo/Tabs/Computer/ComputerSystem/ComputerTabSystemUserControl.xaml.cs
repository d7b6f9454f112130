/*
 * Forwards a computer id to the control's data context, calls that context's Refresh when the
 * control loads, and opens a button's context menu below it on click.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace DorroZo.Tabs.Computer.ComputerSystem
{
    public partial class ComputerTabSystemUserControl
    {
        public ComputerTabSystemUserControl()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            button.ContextMenu.IsEnabled = true;
            // Anchoring the menu to the button makes it open directly beneath the button rather
            // than at the mouse position.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
        }

        private void ComputerTabSystemUserControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((ComputerTabComputerSystemDataContext)DataContext).Refresh();
        }

        /// <summary>
        /// Like the Loaded handler, this casts DataContext to ComputerTabComputerSystemDataContext,
        /// so that context must already be set.
        /// </summary>
        public void SetComputerId(int computerId)
        {
            ((ComputerTabComputerSystemDataContext)DataContext).ComputerId = computerId;
        }

    }
}

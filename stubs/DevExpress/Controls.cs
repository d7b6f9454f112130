// Compile-only stand-in for the DevExpress WPF grid and editor types that the plug-in's XAML and
// converters name. It derives from plain WPF controls so the screens still lay out; WPF never runs here.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Grid
{
    public enum SelectionState
    {
        None,
        Selected,
        Focused
    }

    public enum AutoGenerateColumnsMode
    {
        None,
        AddNew
    }

    public class GridColumn : DataGridTextColumn
    {
        public string FieldName { get; set; }
    }

    public class TableView : Control
    {
        public bool AllowEditing { get; set; }
        public bool ShowGroupPanel { get; set; }
    }

    public class GridControl : ItemsControl
    {
        public AutoGenerateColumnsMode AutoGenerateColumns { get; set; }
        public Collection<GridColumn> Columns { get; } = new Collection<GridColumn>();
        public TableView View { get; set; }
    }
}

namespace DevExpress.Xpf.Editors
{
    public class ComboBoxEdit : ComboBox
    {
    }
}

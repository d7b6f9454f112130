/*
 * Declares three parameterless hooks for refreshing data and updating a view.
 */
namespace DorroZo.Core.Interfaces
{
    public interface IDataContext
    {
        void RefreshData();

        void Refresh();

        void UpdateView();
    }
}

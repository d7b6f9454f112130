/*
 * Contract for a table row that saves itself and loads, optionally by a column.
 */
namespace DorroZo.Database.Models.Interfaces
{
    public interface IDatabaseTable
    {
        void Save();

        void Load(string whereColumn = null);
    }
}

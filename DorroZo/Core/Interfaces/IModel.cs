/*
 * Contract for a model that loads, optionally from mock data, clears and saves.
 */
namespace DorroZo.Core.Interfaces
{
    public interface IModel
    {
        void LoadMock();

        void Load(bool loadMock = false);

        void Clear();

        void Save();
    }
}

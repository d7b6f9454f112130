/*
 * Extends the model contract with the computer lists a dashboard shows and the time of the last
 * data refresh.
 */
using System.Collections.Generic;
using DorroZo.Core.Interfaces;


namespace DorroZo.Dashboard.Computers.Interfaces
{
    public interface IDashboardComputersModel : IModel
    {
        /// <summary>
        /// The displayed list sits beside four filtered lists, and each is a settable IList that
        /// can be replaced as a whole.
        /// </summary>
        IList<IDashboardComputersComputer> DisplayedComputers { get; set; }
        IList<IDashboardComputersComputer> AllComputers { get; set; }
        IList<IDashboardComputersComputer> BelnetiaInstalledComputers { get; set; }
        IList<IDashboardComputersComputer> AttentionRequiredComputers { get; set; }
        IList<IDashboardComputersComputer> InfectedComputers { get; set; }
        /// <summary>
        /// The refresh time is held as a string.
        /// </summary>
        string LastDataRefreshDate { get; set; }
    }
}

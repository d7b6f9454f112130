/*
 * Holds static database access and a logger for server-side code; Decommision clears only the
 * database access.
 */
using LabTech.Interfaces;
using DorroZo.Core.Logging;

namespace DorroZo.LabTech.Server
{
	public class ServerInstance
	{
		public static IDatabaseAccess DatabaseAccess { get; set; }
        public static ApplicationLogger Logger { get; set; }

		public static void Decommision()
		{
			DatabaseAccess = null;
		}
	}
}

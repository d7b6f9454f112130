/*
 * Supplies the host with this plugin's permissions. Initialize stores the host's database access
 * and Control Center 5 views on the shared Global instance. GetPermissionSet then asks the
 * database context for one user's permissions under the plugin's id.
 */
using System;
using System.Collections;
using LabTech.Interfaces;
using DorroZo.Core;
using DorroZo.Properties;
using WelraFenFramework;

namespace DorroZo.LabTech.ControlCenter
{
    public class Permissions : IPermissions
    {
        public void Initialize(IControlCenter host)
        {
            // Assembly resolution is hooked up before any other plugin type on Global is touched.
            ResolveAssemblies.SetupAssemblyResolveOnCurrentAppDomain();
            Global.Instance.Host = host as IDatabaseAccess;
            Global.Instance.CC5 = host as IControlCenter5;
            Global.Instance.Logger.Info("Permissions initalized");
        }

        public void Decommision()
        {
        }

        public Hashtable GetPermissionSet(int userId, bool isSuperAdmin, string userClasses)
        {
            try
            {
                return Global.Instance.AutomateDatabaseContext.GetPermissions(userId, userClasses, isSuperAdmin, Resources.PluginGuid);
            }
            catch (Exception ex)
            {
                Global.Instance.Logger.Error(ex);
            }

            // Any failure is logged and an empty table is returned, so the host gets no
            // permissions instead of an exception.
            return new Hashtable();
        }

        public string Name
        {
            get
            {
                return Resources.PluginName + " - Permissions";
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using WelraFenCWA.Database;
using WelraFenCWA.Logging;
using WelraFenCWA.VelriRen_Automate.Models;

namespace WelraFenCWA.VelriRen_Automate
{
    /// <summary>
    /// Installs monitors in the given order: a monitor's alert template is created from its SQL
    /// when missing and linked to its script, then the monitor's agents row is added, or replaced
    /// when the monitor asks to overwrite. Monitors and templates are matched by name.
    /// </summary>
    public class MonitorManager
    {
        private readonly List<Monitor> _monitors;
        private readonly DatabaseContext _databaseContext;
        private readonly Logger _logger = new Logger();

        public MonitorManager(List<Monitor> monitors, DatabaseContext databaseContext)
        {
            _monitors = monitors;
            _databaseContext = databaseContext;
        }

        public void Install()
        {
            foreach (var monitor in _monitors)
            {
                try
                {
                    Install(monitor);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to install monitor " + monitor.MonitorName);
                }
            }
        }

        private void Install(Monitor monitor)
        {
            var agents = _databaseContext.Table(typeof(Agent));
            Agent existing = agents.SelectOne(monitor.MonitorName, "Name");
            if (existing != null && !monitor.Overwrite) return;

            var agent = monitor.MonitorDatabaseModel ?? new Agent { Name = monitor.MonitorName, DataIn = monitor.MonitorSql };
            agent.AgentID = existing?.AgentID;
            if (monitor.HasCustomAlertTemplate)
            {
                agent.AlertAction = InstallAlertTemplate(monitor);
            }
            agents.Insert(agent, true);
        }

        private int InstallAlertTemplate(Monitor monitor)
        {
            var templates = _databaseContext.Table("alerttemplate", typeof(AlertTemplate));
            AlertTemplate template = templates.SelectOne(monitor.AlertTemplateName, "Name");
            if (template == null)
            {
                _databaseContext.ImportQuery(monitor.AlertTemplateSql);
                template = templates.SelectOne(monitor.AlertTemplateName, "Name");
            }

            LtScript script = _databaseContext.Table(typeof(LtScript)).SelectOne(monitor.AlertTemplateScriptName, "ScriptName");
            var scriptId = script?.ScriptId ?? 0;
            var steps = _databaseContext.Table("alerttemplates", typeof(AlertTemplates));
            var linked = steps.SelectAll("WHERE AlertActionID = " + template.AlertActionID).Cast<AlertTemplates>()
                .Any(s => s.ScriptID == scriptId && s.AlertAction == monitor.AlertAction);
            if (!linked)
            {
                steps.Insert(new AlertTemplates
                {
                    AlertActionID = template.AlertActionID,
                    AlertAction = monitor.AlertAction,
                    ScriptID = scriptId,
                    DayOfWeek = 0,
                    TimeStart = "00:00:00",
                    TimeEnd = "23:59:59",
                    Message = "",
                    GUID = Guid.NewGuid().ToString()
                }, false);
            }
            return template.AlertActionID;
        }
    }
}

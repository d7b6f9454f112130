/*
 * Describes a monitor to install, built in one of two ways. The XML constructor reads the
 * Monitor/NewDataSet/Table element under the document root into an Agent model, takes the name
 * from it, leaves MonitorSql empty and turns Overwrite off. The other constructor takes a name and
 * SQL text directly and turns Overwrite on. Both fill the alert template fields only when a
 * template name is given.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using WelraFenCWA.VelriRen_Automate.Models;

namespace WelraFenCWA.VelriRen_Automate
{
    public class Monitor
    {
        public bool IsAutomateXmlMonitor { get; set; }
        public Agent MonitorDatabaseModel { get; set; }
        public bool Overwrite { get; set; }

        public Monitor(string xmlMonitor, string alertTemplateName = null, string alertTemplateSql = null, string alertTemplateScriptName = null, int alertAction = -1)
        {
            // Parse string to XDocument.
            var monitorXDocument = XDocument.Parse(xmlMonitor);
            var rootNode = monitorXDocument.Root;

            if (rootNode != null)
            {
                // Each of Monitor, NewDataSet and Table must be present; only the first of each is
                // used.
                var monitorXml = rootNode.Element("Monitor").Element("NewDataSet").Element("Table").ToString();

                // The root override lets an element named Table deserialize as Agent, whatever
                // root name Agent itself declares.
                var xRoot = new XmlRootAttribute
                {
                    ElementName = "Table",
                    IsNullable = true
                };
                var serializer = new XmlSerializer(typeof(Agent), xRoot);
                using (TextReader reader = new StringReader(monitorXml))
                {
                    MonitorDatabaseModel = (Agent)serializer.Deserialize(reader);
                }

                IsAutomateXmlMonitor = true;
                Overwrite = false;
                MonitorName = MonitorDatabaseModel.Name;
                MonitorSql = "";
                // Without a template name the other template arguments are ignored, so AlertAction
                // stays 0 rather than taking the -1 default.
                if (alertTemplateName == null)
                {
                    HasCustomAlertTemplate = false;
                    return;
                }

                HasCustomAlertTemplate = true;
                AlertTemplateName = alertTemplateName;
                AlertTemplateSql = alertTemplateSql;
                AlertTemplateScriptName = alertTemplateScriptName;
                AlertAction = alertAction;
            }
            else
            {
                throw new Exception("Failed to parse XML Monitor!");
            }
        }

        public Monitor(string monitorName, string monitorData, string alertTemplateName = null, string alertTemplateSql = null, string alertTemplateScriptName = null, int alertAction = -1)
        {
            IsAutomateXmlMonitor = false;
            Overwrite = true;
            MonitorName = monitorName;
            MonitorSql = monitorData;
            // The same rule applies here: without a template name the SQL, script name and action
            // arguments are dropped.
            if (alertTemplateName == null)
            {
                HasCustomAlertTemplate = false;
                return;
            }

            HasCustomAlertTemplate = true;
            AlertTemplateName = alertTemplateName;
            AlertTemplateSql = alertTemplateSql;
            AlertTemplateScriptName = alertTemplateScriptName;
            AlertAction = alertAction;
        }

        public string MonitorName { get; set; }
        public string MonitorSql { get; set; }
        public bool HasCustomAlertTemplate { get; set; }
        public string AlertTemplateName { get; set; }
        public string AlertTemplateSql { get; set; }
        public string AlertTemplateScriptName { get; set; }
        public int AlertAction { get; set; }
    }
}

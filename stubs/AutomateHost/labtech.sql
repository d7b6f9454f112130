-- Stand-in for the monitoring host's own database `labtech`: only the host tables and columns the
-- plug-in reads or writes. Loaded by start-mariadb.sh (and by the tests) into an empty database.
CREATE TABLE IF NOT EXISTS clients (ClientID int NOT NULL AUTO_INCREMENT PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS locations (LocationID int NOT NULL AUTO_INCREMENT PRIMARY KEY, ClientID int NOT NULL DEFAULT 0, Name varchar(100) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS computers (ComputerID int NOT NULL AUTO_INCREMENT PRIMARY KEY, ClientID int NOT NULL DEFAULT 0, LocationID int NOT NULL DEFAULT 0,
  Name varchar(100) NOT NULL DEFAULT '', Domain varchar(100) NOT NULL DEFAULT '', Username varchar(100) NOT NULL DEFAULT '', OS varchar(200) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS software (APPID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY, ComputerID int NOT NULL DEFAULT 0, Name varchar(200) NOT NULL DEFAULT '', Version varchar(50) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS services (ServiceID int NOT NULL AUTO_INCREMENT PRIMARY KEY, ComputerID int NOT NULL DEFAULT 0, Name varchar(100) NOT NULL DEFAULT '',
  Display varchar(200) NOT NULL DEFAULT '', State varchar(50) NOT NULL DEFAULT '', Startup varchar(50) NOT NULL DEFAULT '', PathName varchar(255) NOT NULL DEFAULT '',
  ServiceType varchar(50) NOT NULL DEFAULT '', UserName varchar(100) NOT NULL DEFAULT '', Last_date datetime NULL, RunLevels varchar(50) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS searchfolders (FolderID int NOT NULL AUTO_INCREMENT PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '', GUID varchar(40) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS sensorchecks (SensID int NOT NULL AUTO_INCREMENT PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '', `SQL` text NULL, QueryType int NOT NULL DEFAULT 0,
  ListDATA text NULL, FolderID int NOT NULL DEFAULT 0, GUID varchar(40) NOT NULL DEFAULT '', SearchXML text NULL);
CREATE TABLE IF NOT EXISTS mastergroups (GroupID int NOT NULL AUTO_INCREMENT PRIMARY KEY, ParentID int NOT NULL DEFAULT 0, Parents varchar(255) NOT NULL DEFAULT '',
  Children varchar(255) NOT NULL DEFAULT '', depth int NOT NULL DEFAULT 0, Name varchar(100) NOT NULL DEFAULT '', FullName varchar(255) NOT NULL DEFAULT '',
  Permissions int NOT NULL DEFAULT 0, Template int NOT NULL DEFAULT 0, AutoJoinScript int NOT NULL DEFAULT 0, Master int NOT NULL DEFAULT 0,
  LimitToParent int NOT NULL DEFAULT 0, Control int NOT NULL DEFAULT 0, ControlID int NOT NULL DEFAULT 0, Notes text NULL, MaintenanceID int NOT NULL DEFAULT 0,
  MaintWindowApplied datetime NULL, GroupType int NOT NULL DEFAULT 0, Priority int NOT NULL DEFAULT 0, GUID varchar(40) NOT NULL DEFAULT '', AssetID int NULL,
  NetworkPermissions int NULL, NetworkJoin int NULL, NetworkJoinOptions int NULL, ContactPermissions int NULL, ContactJoin int NULL, ContactJoinOptions int NULL);
CREATE TABLE IF NOT EXISTS groupagents (AgentID int NOT NULL AUTO_INCREMENT PRIMARY KEY, GroupID int NOT NULL DEFAULT 0, SearchID int NOT NULL DEFAULT 0,
  Name varchar(100) NOT NULL DEFAULT '', CheckAction int NOT NULL DEFAULT 0, AlertAction int NOT NULL DEFAULT 0, AlertMessage text NULL, ContactID int NOT NULL DEFAULT 0,
  `Interval` int NOT NULL DEFAULT 0, `Where` varchar(255) NOT NULL DEFAULT '', What varchar(255) NOT NULL DEFAULT '', DataOut varchar(255) NOT NULL DEFAULT '',
  Comparor int NOT NULL DEFAULT 0, DataIn text NULL, IDField varchar(100) NOT NULL DEFAULT '', AlertStyle int NOT NULL DEFAULT 0, ScriptID int NOT NULL DEFAULT 0,
  DataCollector text NULL, Category int NOT NULL DEFAULT 0, TicketCategory int NOT NULL DEFAULT 0, ScriptTarget int NULL, GUID varchar(40) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS alerttemplate (AlertActionID int NOT NULL AUTO_INCREMENT PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '', Comment text NULL,
  Last_User varchar(50) NOT NULL DEFAULT '', Last_Date datetime NULL, Permission varchar(255) NOT NULL DEFAULT '', EditPermission varchar(255) NOT NULL DEFAULT '',
  GUID varchar(40) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS alerttemplates (AlertID int NOT NULL AUTO_INCREMENT PRIMARY KEY, AlertActionID int NOT NULL DEFAULT 0, DayOfWeek int NOT NULL DEFAULT 0,
  TimeStart time NOT NULL DEFAULT '00:00:00', TimeEnd time NOT NULL DEFAULT '23:59:59', AlertAction int NOT NULL DEFAULT 0, ContactID int NOT NULL DEFAULT 0,
  UserID int NOT NULL DEFAULT 0, ScriptID int NOT NULL DEFAULT 0, Message text NULL, Trump int NOT NULL DEFAULT 0, GUID varchar(40) NOT NULL DEFAULT '',
  WarningAction int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS agents (AgentID int NOT NULL AUTO_INCREMENT PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '', LocID int NOT NULL DEFAULT 0,
  ClientID int NOT NULL DEFAULT 0, ComputerID int NOT NULL DEFAULT 0, DriveID varchar(50) NOT NULL DEFAULT '', CheckAction int NOT NULL DEFAULT 0,
  AlertAction int NOT NULL DEFAULT 0, AlertMessage text NULL, ContactID int NOT NULL DEFAULT 0, `interval` int NOT NULL DEFAULT 0, `Where` varchar(255) NOT NULL DEFAULT '',
  What text NULL, DataOut text NULL, Comparor int NOT NULL DEFAULT 0, DataIn text NULL, LastScan datetime NULL, LastFailed datetime NULL, FailCount int NOT NULL DEFAULT 0,
  IDField varchar(100) NOT NULL DEFAULT '', AlertStyle int NOT NULL DEFAULT 0, Changed int NOT NULL DEFAULT 0, Last_Date datetime NULL, Last_User varchar(50) NOT NULL DEFAULT '',
  ReportCategory int NOT NULL DEFAULT 0, TicketCategory int NOT NULL DEFAULT 0, Flags int NOT NULL DEFAULT 0, GUID varchar(40) NOT NULL DEFAULT '',
  AgentDefaultGUID varchar(40) NOT NULL DEFAULT '', WarningCount int NOT NULL DEFAULT 0, DeviceId int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS commands (CmdID int NOT NULL AUTO_INCREMENT PRIMARY KEY, ComputerID int NOT NULL DEFAULT 0, Command int NOT NULL DEFAULT 0,
  Parameters text NULL, Status int NOT NULL DEFAULT 0, FastTalk tinyint(1) NOT NULL DEFAULT 0, DateUpdated timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS remotecommands (ID int NOT NULL PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '', Description text NULL, Level int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS auditactions (ActionId int NOT NULL AUTO_INCREMENT PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '', Level int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS users (UserID int NOT NULL AUTO_INCREMENT PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '', Email varchar(100) NOT NULL DEFAULT '',
  ClientID varchar(255) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS userclasses (ClassID int NOT NULL AUTO_INCREMENT PRIMARY KEY, Name varchar(100) NOT NULL DEFAULT '', Permissions bigint NOT NULL DEFAULT 0,
  PermissionsHigh bigint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS userclasspluginpermissions (ClassID int NOT NULL DEFAULT 0, PluginGuid varchar(40) NOT NULL DEFAULT '', Permissions bigint NOT NULL DEFAULT 0,
  PRIMARY KEY (ClassID, PluginGuid));
CREATE TABLE IF NOT EXISTS usersec (UserID int NOT NULL DEFAULT 0, ClientID int NOT NULL DEFAULT 0, ComputerID int NOT NULL DEFAULT 0, Permission bigint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS scriptfolders (FolderID int NOT NULL AUTO_INCREMENT PRIMARY KEY, ParentID int NOT NULL DEFAULT 0, Name varchar(100) NOT NULL DEFAULT '',
  GUID varchar(40) NOT NULL DEFAULT '');
CREATE TABLE IF NOT EXISTS lt_scripts (ScriptId int NOT NULL AUTO_INCREMENT PRIMARY KEY, FolderId int NOT NULL DEFAULT 0, ScriptName varchar(100) NOT NULL DEFAULT '',
  ScriptNotes text NULL, Permission varchar(255) NOT NULL DEFAULT '', EditPermission varchar(255) NOT NULL DEFAULT '', ComputerScript tinyint(1) NOT NULL DEFAULT 0,
  LocationScript tinyint(1) NOT NULL DEFAULT 0, MaintenanceScript tinyint(1) NOT NULL DEFAULT 0, FunctionScript tinyint(1) NOT NULL DEFAULT 0, LicenseData text NULL,
  ScriptData mediumtext NULL, ScriptVersion int NOT NULL DEFAULT 0, ScriptGuid varchar(40) NOT NULL DEFAULT '', ScriptFlags int NOT NULL DEFAULT 0, Parameters text NULL,
  Last_User varchar(50) NOT NULL DEFAULT '', Last_Date datetime NULL);
-- The host ships these two alert templates; the plug-in's remote monitor looks them up by name.
INSERT IGNORE INTO alerttemplate (AlertActionID, Name, GUID) VALUES (1, 'Default - Create Automate Ticket', '00000000-0000-0000-0000-000000000001'),
  (2, '~Autofix Action Restart Service', '00000000-0000-0000-0000-000000000002');

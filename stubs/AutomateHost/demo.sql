-- Demo host data for the README walk-through and the tests (load it after the plug-in's first
-- start made its tables): client 1 (console site Alpha) with a workstation, a server, a computer
-- whose machine id belongs to site Beta and a Mac; client 2 (site Beta) with one computer; client 3
-- without a site. The machine ids are as the agents reported them. Matches stubs/BelnetiaApi/seed.json.
INSERT INTO clients (ClientID, Name) VALUES (1, 'Alpha'), (2, 'Beta'), (3, 'NoSite');
INSERT INTO computers (ComputerID, ClientID, Name, OS) VALUES (1, 1, 'alpha-pc1', 'Microsoft Windows 11 Pro x64'),
  (2, 1, 'alpha-srv1', 'Microsoft Windows Server 2022 x64'), (3, 1, 'alpha-pc2', 'Microsoft Windows 10 Pro'),
  (4, 2, 'beta-pc2', 'Microsoft Windows 11 Pro x64'), (5, 1, 'alpha-mac', 'Mac OS X 14');
INSERT INTO software (ComputerID, Name) VALUES (1, 'Belnetia SecureAnywhere'), (2, 'Belnetia SecureAnywhere'),
  (3, 'Belnetia SecureAnywhere'), (4, 'Belnetia SecureAnywhere'), (5, 'Belnetia SecureAnywhere');
INSERT INTO services (ComputerID, Name, State) VALUES (1, 'WRSVC', 'Running'), (2, 'WRSVC', 'Running'), (3, 'WRSVC', 'Running'), (4, 'WRSVC', 'Running');
INSERT INTO plugin_belnetia_sa_cls_basic (ClientID, SiteId, SiteKeycode) VALUES (1, 'site-alpha', 'ALPHA-KEY-0001'), (2, 'site-beta', 'BETA-KEY-0002');
INSERT INTO plugin_belnetia_sa_cd_skystatus (ComputerID, MachineId) VALUES (1, 'M-A1'), (2, 'M-A2'), (3, 'M-B1'), (4, 'M-B2');
-- Control Center users: user 2 (class 3, allowed for the plug-in) and user 3 (class 5, not allowed).
INSERT INTO users (UserID, Name, ClientID) VALUES (2, 'tech', '1'), (3, 'guest', '2');
INSERT INTO userclasspluginpermissions (ClassID, PluginGuid) VALUES (3, 'e3d22023-780b-4551-b63b-c58c8f0604ba');

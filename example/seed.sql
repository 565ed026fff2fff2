-- Rows the example shows: one UFSystem user (demo / demo), a few tabs and modules of portal 0.
INSERT IGNORE INTO UFSystem.ua_user (cUser_Id, cUser_Name, cPassword) VALUES ('demo', 'Demo User', 'demo');
INSERT IGNORE INTO Portal.rb_Tabs (TabID, ParentTabID, TabOrder, PortalID, TabName, MobileTabName, AuthorizedRoles, SystemID) VALUES
  (1, NULL, 1, 0, 'Home', '', 'Everyone;', 'DP'),
  (2, NULL, 2, 0, 'News & Events', '', 'Everyone;', 'DP'),
  (3, 2, 1, 0, 'Archive', '', 'Everyone;', 'DP');
INSERT IGNORE INTO Portal.rb_ModuleDefinitions (ModuleDefID, PortalID, GeneralModDefID) VALUES (1, 0, '0b113f51-fea3-499a-98e7-7b83c192fdbb');
INSERT IGNORE INTO Portal.rb_Modules (ModuleID, TabID, ModuleDefID, ModuleOrder, PaneName, ModuleTitle) VALUES
  (1, 1, 1, 1, 'ContentPane', 'Welcome'),
  (2, 2, 1, 1, 'ContentPane', 'Latest news');

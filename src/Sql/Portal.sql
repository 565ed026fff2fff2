-- Portal database schema for the portal data provider (SqlCacheDataProvider), MariaDB dialect, loaded by stubs/SqlServer/start.sh.
-- Idempotent: tables IF NOT EXISTS, procedures OR REPLACE, seed rows INSERT IGNORE. GUIDs are CHAR(36), lowercase.

CREATE TABLE IF NOT EXISTS rb_Portals (
  PortalID INT AUTO_INCREMENT PRIMARY KEY,
  PortalAlias VARCHAR(128), PortalName VARCHAR(128), PortalPath VARCHAR(128),
  AlwaysShowEditButton TINYINT(1) NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS rb_PortalSettings (
  PortalID INT NOT NULL, SettingName VARCHAR(50) NOT NULL, SettingValue VARCHAR(256),
  PRIMARY KEY (PortalID, SettingName));

CREATE TABLE IF NOT EXISTS rb_GeneralModuleDefinitions (
  GeneralModDefID CHAR(36) NOT NULL PRIMARY KEY,
  FriendlyName VARCHAR(128), DesktopSrc VARCHAR(256), MobileSrc VARCHAR(256),
  AssemblyName VARCHAR(50), ClassName VARCHAR(128),
  Admin TINYINT(1) NOT NULL DEFAULT 0, Searchable TINYINT(1) NOT NULL DEFAULT 0,
  SystemID VARCHAR(50), ActionSrcType INT, ActionSrc VARCHAR(256),
  NavigationTarget VARCHAR(50), NavigationURL VARCHAR(256), Description VARCHAR(512),
  IsFixed TINYINT(1) NOT NULL DEFAULT 0, URLParam VARCHAR(256));

CREATE TABLE IF NOT EXISTS rb_ModuleDefinitions (
  ModuleDefID INT AUTO_INCREMENT PRIMARY KEY,
  PortalID INT NOT NULL, GeneralModDefID CHAR(36) NOT NULL,
  UNIQUE KEY (PortalID, GeneralModDefID));

CREATE TABLE IF NOT EXISTS rb_Modules (
  ModuleID INT AUTO_INCREMENT PRIMARY KEY,
  TabID INT NOT NULL, ModuleDefID INT NOT NULL, ModuleOrder INT NOT NULL DEFAULT 0,
  PaneName VARCHAR(50), ModuleTitle VARCHAR(256));

CREATE TABLE IF NOT EXISTS rb_ModuleSettings (
  ModuleID INT NOT NULL, SettingName VARCHAR(50) NOT NULL, SettingValue VARCHAR(1500),
  PRIMARY KEY (ModuleID, SettingName));

CREATE TABLE IF NOT EXISTS rb_Tabs (
  TabID INT AUTO_INCREMENT PRIMARY KEY,
  ParentTabID INT NULL, TabOrder INT NOT NULL DEFAULT 0, PortalID INT NOT NULL,
  TabName VARCHAR(200), MobileTabName VARCHAR(50), AuthorizedRoles VARCHAR(512),
  ShowMobile TINYINT(1) NOT NULL DEFAULT 0, TabLayout VARCHAR(50) NULL,
  IsDeploy TINYINT(1) NOT NULL DEFAULT 1, SystemID VARCHAR(50));

CREATE TABLE IF NOT EXISTS rb_TabSettings (
  TabID INT NOT NULL, SettingName VARCHAR(50) NOT NULL, SettingValue VARCHAR(1500),
  PRIMARY KEY (TabID, SettingName));

CREATE TABLE IF NOT EXISTS rb_Tabs_Profile (
  UserID VARCHAR(100) NOT NULL PRIMARY KEY, ProfileData LONGTEXT);

CREATE TABLE IF NOT EXISTS rb_Modules_Profile (
  UserID VARCHAR(100) NOT NULL PRIMARY KEY, ProfileData LONGTEXT);

CREATE TABLE IF NOT EXISTS rb_PortalSettings_Profile (
  PortalID INT NOT NULL, UserID VARCHAR(100) NOT NULL,
  SettingName VARCHAR(50) NOT NULL, SettingValue VARCHAR(1500),
  PRIMARY KEY (PortalID, UserID, SettingName));

CREATE TABLE IF NOT EXISTS rb_ModuleActions (
  cModuleGUID CHAR(36) NOT NULL, cActionID VARCHAR(64) NOT NULL, cActionName VARCHAR(256),
  iGrade INT, bEnd TINYINT(1), cParentActionID VARCHAR(64), cPermID VARCHAR(200),
  PRIMARY KEY (cModuleGUID, cActionID));

CREATE TABLE IF NOT EXISTS rb_ModuleDefaultActions (
  cModuleGUID CHAR(36) NOT NULL, cActionID VARCHAR(64), cActionName VARCHAR(256) NOT NULL,
  cPermID VARCHAR(100), cSupport VARCHAR(50),
  PRIMARY KEY (cModuleGUID, cActionName));

CREATE TABLE IF NOT EXISTS rb_Solutions (
  SolutionID INT AUTO_INCREMENT PRIMARY KEY, Description VARCHAR(256));

CREATE TABLE IF NOT EXISTS rb_SolutionModuleDefinitions (
  SolutionID INT NOT NULL, GeneralModDefID CHAR(36) NOT NULL,
  PRIMARY KEY (SolutionID, GeneralModDefID));

-- Column order matters: the provider inserts without a column list.
CREATE TABLE IF NOT EXISTS rb_SubSystemDefinitions (
  cSystemID VARCHAR(50) NOT NULL PRIMARY KEY,
  cSystemName VARCHAR(100), cSystemVersion VARCHAR(50), cAppServerName VARCHAR(100),
  cAppServerPort VARCHAR(20), cAppServerURL VARCHAR(256), cLoginURL VARCHAR(256),
  bIsAvailable TINYINT(1) NOT NULL DEFAULT 0, cDescription VARCHAR(512));

CREATE TABLE IF NOT EXISTS rb_SubSystemSettings (
  cSystemID VARCHAR(50) NOT NULL, cSettingKey VARCHAR(100) NOT NULL, cSettingValue VARCHAR(1000),
  PRIMARY KEY (cSystemID, cSettingKey));

CREATE TABLE IF NOT EXISTS uf_Profile (
  UserId VARCHAR(100) NOT NULL, PortalId INT NOT NULL, ProfileData LONGTEXT, CreatedDate DATETIME,
  KEY (UserId, PortalId));

CREATE TABLE IF NOT EXISTS rb_Users (
  UserID INT AUTO_INCREMENT PRIMARY KEY, PortalID INT NOT NULL,
  Name VARCHAR(50), Email VARCHAR(100) NOT NULL, Password VARCHAR(40),
  UNIQUE KEY (PortalID, Email));

CREATE TABLE IF NOT EXISTS rb_Roles (
  RoleID INT AUTO_INCREMENT PRIMARY KEY, PortalID INT NOT NULL, RoleName VARCHAR(50));

CREATE TABLE IF NOT EXISTS rb_UserRoles (
  UserID INT NOT NULL, RoleID INT NOT NULL, PRIMARY KEY (UserID, RoleID));

CREATE TABLE IF NOT EXISTS rb_UsersOnline (
  UserID VARCHAR(100) NOT NULL PRIMARY KEY, PortalID INT, TabID INT, LastActiveDate DATETIME);

-- The general module definitions CreatePortal names by GUID.
INSERT IGNORE INTO rb_GeneralModuleDefinitions (GeneralModDefID, FriendlyName, DesktopSrc, MobileSrc, Admin) VALUES
  ('0b113f51-fea3-499a-98e7-7b83c192fdbb', 'Html', '', '', 0),
  ('ebbb01b1-fbb5-4e79-8fc4-59bca1d0554e', 'Settings', '', '', 1),
  ('1c575d94-70fc-4a83-80c3-2087f726cbb3', 'Tabs', '', '', 1),
  ('a406a674-76eb-4bc1-bb35-50cd2c251f9c', 'Roles', '', '', 1),
  ('a0f1f62b-fdc7-4de5-bbad-a5daf31d960a', 'Login', '', '', 0),
  ('b6a48596-9047-4564-8555-61e3b31d7272', 'Users', '', '', 1),
  ('5e0db0c7-fd54-4f55-acf5-6ecf0efa59c0', 'Modules', '', '', 1),
  ('25e3290e-3b9a-4302-9384-9ca01243c00f', 'Links', '', '', 0);

DELIMITER //

-- Portals

CREATE OR REPLACE PROCEDURE rb_AddPortal(p_PortalAlias VARCHAR(128), p_PortalName VARCHAR(128),
  p_PortalPath VARCHAR(128), p_AlwaysShowEditButton TINYINT(1), OUT p_PortalID INT)
BEGIN
  INSERT INTO rb_Portals (PortalAlias, PortalName, PortalPath, AlwaysShowEditButton)
  VALUES (p_PortalAlias, p_PortalName, p_PortalPath, IFNULL(p_AlwaysShowEditButton, 0));
  SET p_PortalID = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE rb_DeletePortal(p_PortalID INT)
BEGIN
  DELETE s FROM rb_ModuleSettings s JOIN rb_Modules m ON m.ModuleID = s.ModuleID
    JOIN rb_Tabs t ON t.TabID = m.TabID WHERE t.PortalID = p_PortalID;
  DELETE s FROM rb_ModuleSettings s JOIN rb_Modules m ON m.ModuleID = s.ModuleID
    JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID WHERE d.PortalID = p_PortalID;
  DELETE m FROM rb_Modules m JOIN rb_Tabs t ON t.TabID = m.TabID WHERE t.PortalID = p_PortalID;
  DELETE m FROM rb_Modules m JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID
    WHERE d.PortalID = p_PortalID;
  DELETE s FROM rb_TabSettings s JOIN rb_Tabs t ON t.TabID = s.TabID WHERE t.PortalID = p_PortalID;
  DELETE FROM rb_Tabs WHERE PortalID = p_PortalID;
  DELETE FROM rb_ModuleDefinitions WHERE PortalID = p_PortalID;
  DELETE FROM rb_PortalSettings WHERE PortalID = p_PortalID;
  DELETE ur FROM rb_UserRoles ur JOIN rb_Users u ON u.UserID = ur.UserID WHERE u.PortalID = p_PortalID;
  DELETE FROM rb_Users WHERE PortalID = p_PortalID;
  DELETE FROM rb_Roles WHERE PortalID = p_PortalID;
  DELETE FROM rb_Portals WHERE PortalID = p_PortalID;
END //

CREATE OR REPLACE PROCEDURE rb_GetPortals()
BEGIN
  SELECT PortalID, PortalAlias, PortalName, PortalPath, AlwaysShowEditButton
  FROM rb_Portals ORDER BY PortalID;
END //

CREATE OR REPLACE PROCEDURE rb_UpdatePortalInfo(p_PortalID INT, p_PortalName VARCHAR(128),
  p_PortalPath VARCHAR(128), p_AlwaysShowEditButton TINYINT(1))
BEGIN
  UPDATE rb_Portals SET PortalName = p_PortalName, PortalPath = p_PortalPath,
    AlwaysShowEditButton = IFNULL(p_AlwaysShowEditButton, 0)
  WHERE PortalID = p_PortalID;
END //

CREATE OR REPLACE PROCEDURE rb_UpdatePortalSetting(p_PortalID INT, p_SettingName VARCHAR(50),
  p_SettingValue VARCHAR(256))
BEGIN
  INSERT INTO rb_PortalSettings (PortalID, SettingName, SettingValue)
  VALUES (p_PortalID, p_SettingName, p_SettingValue)
  ON DUPLICATE KEY UPDATE SettingValue = p_SettingValue;
END //

-- General module definitions

CREATE OR REPLACE PROCEDURE rb_AddGeneralModuleDefinitions(p_GeneralModDefID CHAR(36),
  p_FriendlyName VARCHAR(128), p_DesktopSrc VARCHAR(256), p_MobileSrc VARCHAR(256),
  p_AssemblyName VARCHAR(50), p_ClassName VARCHAR(128), p_Admin TINYINT(1), p_Searchable TINYINT(1),
  p_SystemID VARCHAR(50), p_ActionSrcType INT, p_ActionSrc VARCHAR(256), p_NavigationTarget VARCHAR(50),
  p_NavigationURL VARCHAR(256), p_Description VARCHAR(512), p_IsFixed VARCHAR(5), p_URLParam VARCHAR(256))
BEGIN
  INSERT INTO rb_GeneralModuleDefinitions (GeneralModDefID, FriendlyName, DesktopSrc, MobileSrc,
    AssemblyName, ClassName, Admin, Searchable, SystemID, ActionSrcType, ActionSrc,
    NavigationTarget, NavigationURL, Description, IsFixed, URLParam)
  VALUES (LOWER(p_GeneralModDefID), p_FriendlyName, p_DesktopSrc, p_MobileSrc, p_AssemblyName,
    p_ClassName, IFNULL(p_Admin, 0), IFNULL(p_Searchable, 0), p_SystemID, p_ActionSrcType, p_ActionSrc,
    p_NavigationTarget, p_NavigationURL, p_Description, p_IsFixed IN ('1', 't', 'true', 'y') IS TRUE, p_URLParam)
  ON DUPLICATE KEY UPDATE FriendlyName = VALUES(FriendlyName), DesktopSrc = VALUES(DesktopSrc),
    MobileSrc = VALUES(MobileSrc), AssemblyName = VALUES(AssemblyName), ClassName = VALUES(ClassName),
    Admin = VALUES(Admin), Searchable = VALUES(Searchable), SystemID = VALUES(SystemID),
    ActionSrcType = VALUES(ActionSrcType), ActionSrc = VALUES(ActionSrc),
    NavigationTarget = VALUES(NavigationTarget), NavigationURL = VALUES(NavigationURL),
    Description = VALUES(Description), IsFixed = VALUES(IsFixed), URLParam = VALUES(URLParam);
END //

CREATE OR REPLACE PROCEDURE rb_UpdateGeneralModuleDefinitions(p_GeneralModDefID CHAR(36),
  p_FriendlyName VARCHAR(128), p_DesktopSrc VARCHAR(256), p_MobileSrc VARCHAR(256),
  p_AssemblyName VARCHAR(50), p_ClassName VARCHAR(128), p_Admin TINYINT(1), p_Searchable TINYINT(1),
  p_SystemID VARCHAR(50), p_ActionSrcType INT, p_ActionSrc VARCHAR(256), p_NavigationTarget VARCHAR(50),
  p_NavigationURL VARCHAR(256), p_Description VARCHAR(512), p_IsFixed VARCHAR(5))
BEGIN
  UPDATE rb_GeneralModuleDefinitions SET FriendlyName = p_FriendlyName, DesktopSrc = p_DesktopSrc,
    MobileSrc = p_MobileSrc, AssemblyName = p_AssemblyName, ClassName = p_ClassName,
    Admin = IFNULL(p_Admin, 0), Searchable = IFNULL(p_Searchable, 0), SystemID = p_SystemID,
    ActionSrcType = p_ActionSrcType, ActionSrc = p_ActionSrc, NavigationTarget = p_NavigationTarget,
    NavigationURL = p_NavigationURL, Description = p_Description,
    IsFixed = p_IsFixed IN ('1', 't', 'true', 'y') IS TRUE
  WHERE GeneralModDefID = p_GeneralModDefID;
END //

CREATE OR REPLACE PROCEDURE rb_DeleteModuleDefinition(p_ModuleDefID CHAR(36))
BEGIN
  DELETE s FROM rb_ModuleSettings s JOIN rb_Modules m ON m.ModuleID = s.ModuleID
    JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID WHERE d.GeneralModDefID = p_ModuleDefID;
  DELETE m FROM rb_Modules m JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID
    WHERE d.GeneralModDefID = p_ModuleDefID;
  DELETE FROM rb_ModuleDefinitions WHERE GeneralModDefID = p_ModuleDefID;
  DELETE FROM rb_SolutionModuleDefinitions WHERE GeneralModDefID = p_ModuleDefID;
  DELETE FROM rb_GeneralModuleDefinitions WHERE GeneralModDefID = p_ModuleDefID;
END //

CREATE OR REPLACE PROCEDURE rb_GetSingleModuleDefinition(p_GeneralModDefID CHAR(36))
BEGIN
  SELECT * FROM rb_GeneralModuleDefinitions WHERE GeneralModDefID = p_GeneralModDefID;
END //

CREATE OR REPLACE PROCEDURE rb_GetModuleDefinitions()
BEGIN
  SELECT * FROM rb_GeneralModuleDefinitions ORDER BY FriendlyName;
END //

CREATE OR REPLACE PROCEDURE rb_GetGeneralModuleDefinitionByName(p_FriendlyName VARCHAR(128),
  OUT p_ModuleID CHAR(36))
BEGIN
  SET p_ModuleID = (SELECT GeneralModDefID FROM rb_GeneralModuleDefinitions
    WHERE FriendlyName = p_FriendlyName ORDER BY GeneralModDefID LIMIT 1);
END //

CREATE OR REPLACE PROCEDURE rb_GetSolutions()
BEGIN
  SELECT SolutionID, Description FROM rb_Solutions ORDER BY SolutionID;
END //

CREATE OR REPLACE PROCEDURE rb_GetSolutionModuleDefinitions(p_SolutionID INT)
BEGIN
  SELECT GeneralModDefID FROM rb_SolutionModuleDefinitions WHERE SolutionID = p_SolutionID;
END //

-- A portal's module definitions

CREATE OR REPLACE PROCEDURE rb_UpdateModuleDefinitions(p_GeneralModDefID CHAR(36), p_PortalID INT,
  p_ischecked TINYINT(1))
BEGIN
  IF p_ischecked THEN
    INSERT IGNORE INTO rb_ModuleDefinitions (PortalID, GeneralModDefID)
    VALUES (p_PortalID, LOWER(p_GeneralModDefID));
  ELSE
    DELETE s FROM rb_ModuleSettings s JOIN rb_Modules m ON m.ModuleID = s.ModuleID
      JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID
      WHERE d.PortalID = p_PortalID AND d.GeneralModDefID = p_GeneralModDefID;
    DELETE m FROM rb_Modules m JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID
      WHERE d.PortalID = p_PortalID AND d.GeneralModDefID = p_GeneralModDefID;
    DELETE FROM rb_ModuleDefinitions WHERE PortalID = p_PortalID AND GeneralModDefID = p_GeneralModDefID;
  END IF;
END //

CREATE OR REPLACE PROCEDURE rb_GetCurrentModuleDefinitions(p_PortalID INT, p_Language VARCHAR(10),
  p_cSystemID VARCHAR(50))
BEGIN
  SELECT g.GeneralModDefID, g.FriendlyName, g.DesktopSrc, g.MobileSrc, d.ModuleDefID,
    g.Admin, g.Searchable, g.SystemID
  FROM rb_ModuleDefinitions d JOIN rb_GeneralModuleDefinitions g ON g.GeneralModDefID = d.GeneralModDefID
  WHERE d.PortalID = p_PortalID AND (p_cSystemID IS NULL OR g.SystemID = p_cSystemID)
  ORDER BY g.FriendlyName;
END //

CREATE OR REPLACE PROCEDURE rb_GetModuleDefinitionByGuid(p_Guid CHAR(36), p_PortalID INT,
  OUT p_ModuleDefID INT)
BEGIN
  SET p_ModuleDefID = (SELECT ModuleDefID FROM rb_ModuleDefinitions
    WHERE GeneralModDefID = p_Guid AND PortalID = p_PortalID LIMIT 1);
END //

CREATE OR REPLACE PROCEDURE rb_GetModuleDefinitionByName(p_FriendlyName VARCHAR(128), p_PortalID INT,
  OUT p_ModuleDefID INT)
BEGIN
  SET p_ModuleDefID = (SELECT d.ModuleDefID FROM rb_ModuleDefinitions d
    JOIN rb_GeneralModuleDefinitions g ON g.GeneralModDefID = d.GeneralModDefID
    WHERE g.FriendlyName = p_FriendlyName AND d.PortalID = p_PortalID ORDER BY d.ModuleDefID LIMIT 1);
END //

CREATE OR REPLACE PROCEDURE rb_GetModuleInUse(p_ModuleID CHAR(36))
BEGIN
  SELECT p.PortalID, p.PortalAlias, p.PortalName
  FROM rb_Portals p JOIN rb_ModuleDefinitions d ON d.PortalID = p.PortalID
  WHERE d.GeneralModDefID = p_ModuleID ORDER BY p.PortalID;
END //

-- Module instances

CREATE OR REPLACE PROCEDURE rb_GetModulesAllPortals()
BEGIN
  SELECT ModuleID, ModuleTitle FROM (
    SELECT 0 AS k, 0 AS ModuleID, CAST('NO_MODULE' AS CHAR(256)) AS ModuleTitle
    UNION ALL
    SELECT 1, m.ModuleID, m.ModuleTitle FROM rb_Modules m) x
  ORDER BY k, ModuleTitle, ModuleID;
END //

CREATE OR REPLACE PROCEDURE rb_GetModulesSinglePortal(p_PortalID INT)
BEGIN
  SELECT ModuleID, ModuleTitle FROM (
    SELECT 0 AS k, 0 AS ModuleID, CAST('NO_MODULE' AS CHAR(256)) AS ModuleTitle
    UNION ALL
    SELECT 1, m.ModuleID, m.ModuleTitle FROM rb_Modules m JOIN rb_Tabs t ON t.TabID = m.TabID
    WHERE t.PortalID = p_PortalID) x
  ORDER BY k, ModuleTitle, ModuleID;
END //

CREATE OR REPLACE PROCEDURE rb_GetModulesByName(p_ModuleName VARCHAR(128), p_PortalID INT)
BEGIN
  SELECT m.ModuleID, m.ModuleTitle
  FROM rb_Modules m JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID
    JOIN rb_GeneralModuleDefinitions g ON g.GeneralModDefID = d.GeneralModDefID
  WHERE g.FriendlyName = p_ModuleName AND d.PortalID = p_PortalID ORDER BY m.ModuleID;
END //

CREATE OR REPLACE PROCEDURE sp_wj_CheckModuleDeploy(p_ModuleDefID VARCHAR(64))
BEGIN
  SELECT m.ModuleID, m.TabID, m.ModuleTitle
  FROM rb_Modules m JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID
  WHERE d.GeneralModDefID = p_ModuleDefID
  ORDER BY m.ModuleID;
END //

CREATE OR REPLACE PROCEDURE sp_wj_GetModuleGUIDbyModuleID(p_ModuleID INT)
BEGIN
  SELECT d.GeneralModDefID
  FROM rb_Modules m JOIN rb_ModuleDefinitions d ON d.ModuleDefID = m.ModuleDefID
  WHERE m.ModuleID = p_ModuleID;
END //

-- Actions

CREATE OR REPLACE PROCEDURE rb_AddModuleActions(p_ModuleID CHAR(36), p_ActionID VARCHAR(64),
  p_ActionName VARCHAR(256), p_Grade INT, p_End TINYINT(1), p_ParentActionID VARCHAR(64),
  p_cPermID VARCHAR(200))
BEGIN
  INSERT INTO rb_ModuleActions (cModuleGUID, cActionID, cActionName, iGrade, bEnd, cParentActionID, cPermID)
  VALUES (LOWER(p_ModuleID), p_ActionID, p_ActionName, p_Grade, p_End, p_ParentActionID, p_cPermID)
  ON DUPLICATE KEY UPDATE cActionName = p_ActionName, iGrade = p_Grade, bEnd = p_End,
    cParentActionID = p_ParentActionID, cPermID = p_cPermID;
END //

CREATE OR REPLACE PROCEDURE rb_DeleteModuleActions(p_ModuleID CHAR(36))
BEGIN
  DELETE FROM rb_ModuleActions WHERE cModuleGUID = p_ModuleID;
END //

CREATE OR REPLACE PROCEDURE rb_AddModuleDefaultActions(p_ModuleGUID CHAR(36), p_ActionID VARCHAR(64),
  p_ActionName VARCHAR(256), p_PermID VARCHAR(100), p_Support VARCHAR(50))
BEGIN
  INSERT INTO rb_ModuleDefaultActions (cModuleGUID, cActionID, cActionName, cPermID, cSupport)
  VALUES (LOWER(p_ModuleGUID), p_ActionID, p_ActionName, p_PermID, p_Support)
  ON DUPLICATE KEY UPDATE cActionID = p_ActionID, cPermID = p_PermID, cSupport = p_Support;
END //

CREATE OR REPLACE PROCEDURE rb_DeleteModuleDefaultActions(p_ModuleGUID CHAR(36))
BEGIN
  DELETE FROM rb_ModuleDefaultActions WHERE cModuleGUID = p_ModuleGUID;
END //

-- Tabs: <Crumbs><Crumb TabID="1" Level="0">Home</Crumb>...</Crumbs>, root first, names raw.

CREATE OR REPLACE PROCEDURE rb_GetTabCrumbs(p_TabID INT, OUT p_CrumbsXML VARCHAR(4000))
BEGIN
  DECLARE v_id INT DEFAULT p_TabID;
  DECLARE v_d INT DEFAULT 0;
  DECLARE v_k INT DEFAULT 0;
  DECLARE v_xml TEXT DEFAULT '';
  -- depth of the chain (at most 100, in case of a cycle)
  WHILE v_id IS NOT NULL AND v_d < 100 AND EXISTS (SELECT 1 FROM rb_Tabs WHERE TabID = v_id) DO
    SET v_d = v_d + 1, v_id = (SELECT ParentTabID FROM rb_Tabs WHERE TabID = v_id);
  END WHILE;
  SET v_id = p_TabID;
  WHILE v_k < v_d DO
    SET v_xml = CONCAT('<Crumb TabID="', v_id, '" Level="', v_d - 1 - v_k, '">',
      IFNULL((SELECT TabName FROM rb_Tabs WHERE TabID = v_id), ''), '</Crumb>', v_xml);
    SET v_k = v_k + 1, v_id = (SELECT ParentTabID FROM rb_Tabs WHERE TabID = v_id);
  END WHILE;
  SET p_CrumbsXML = LEFT(CONCAT('<Crumbs>', v_xml, '</Crumbs>'), 4000);
END //

-- Users and roles

CREATE OR REPLACE PROCEDURE rb_GetSingleUser(p_PortalID INT, p_Email VARCHAR(100), p_IDLang CHAR(2))
BEGIN
  SELECT UserID, PortalID, Name, Email, Password FROM rb_Users
  WHERE PortalID = p_PortalID AND Email = p_Email;
END //

CREATE OR REPLACE PROCEDURE rb_AddRole(p_PortalID INT, p_RoleName VARCHAR(50), OUT p_RoleID INT)
BEGIN
  INSERT INTO rb_Roles (PortalID, RoleName) VALUES (p_PortalID, p_RoleName);
  SET p_RoleID = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE rb_AddUser(p_PortalID INT, p_Name VARCHAR(50), p_Email VARCHAR(100),
  p_Password VARCHAR(40), OUT p_UserID INT)
BEGIN
  INSERT INTO rb_Users (PortalID, Name, Email, Password) VALUES (p_PortalID, p_Name, p_Email, p_Password);
  SET p_UserID = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE rb_AddUserRole(p_UserID INT, p_RoleID INT)
BEGIN
  INSERT IGNORE INTO rb_UserRoles (UserID, RoleID) VALUES (p_UserID, p_RoleID);
END //

-- Subsystems: one definition with each of its settings; one row with NULL settings if it has none.

CREATE OR REPLACE PROCEDURE rb_GetSubSystemSettings(p_SystemID VARCHAR(50), p_Language VARCHAR(10))
BEGIN
  SELECT d.cSystemID, d.cSystemName, d.cSystemVersion, d.cAppServerName, d.cAppServerPort,
    d.cAppServerURL, d.cLoginURL, d.bIsAvailable, d.cDescription, s.cSettingKey, s.cSettingValue
  FROM rb_SubSystemDefinitions d LEFT JOIN rb_SubSystemSettings s ON s.cSystemID = d.cSystemID
  WHERE d.cSystemID = p_SystemID
  ORDER BY s.cSettingKey;
END //

-- Online users

CREATE OR REPLACE PROCEDURE UpdateOnlineUser(p_UserID VARCHAR(100), p_PortalID INT, p_TabID INT,
  p_LastActiveDate DATETIME)
BEGIN
  INSERT INTO rb_UsersOnline (UserID, PortalID, TabID, LastActiveDate)
  VALUES (p_UserID, p_PortalID, p_TabID, p_LastActiveDate)
  ON DUPLICATE KEY UPDATE PortalID = p_PortalID, TabID = p_TabID, LastActiveDate = p_LastActiveDate;
END //

CREATE OR REPLACE PROCEDURE DeleteUsersOnline(p_Time INT)
BEGIN
  DELETE FROM rb_UsersOnline WHERE LastActiveDate < NOW() - INTERVAL p_Time MINUTE;
END //

DELIMITER ;

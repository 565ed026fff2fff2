-- UFSystem schema for the portal data provider (SqlCacheDataProvider), MariaDB dialect, loaded by stubs/SqlServer/start.sh.
-- Idempotent: tables IF NOT EXISTS. Users, their rights and their groups, as the provider's SQL reads them.

CREATE TABLE IF NOT EXISTS ua_user (
  cUser_Id VARCHAR(20) NOT NULL PRIMARY KEY,
  cUser_Name VARCHAR(40) NOT NULL DEFAULT '',
  cPassword VARCHAR(255));

CREATE TABLE IF NOT EXISTS ua_holdauth (
  cUser_Id VARCHAR(20) NOT NULL, cAuth_Id VARCHAR(50) NOT NULL,
  cAcc_Id VARCHAR(20) NOT NULL, iYear INT NOT NULL, iIsUser TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (cUser_Id, cAuth_Id, cAcc_Id, iYear));

CREATE TABLE IF NOT EXISTS ua_role (
  cUser_Id VARCHAR(20) NOT NULL, cGroup_Id VARCHAR(20) NOT NULL,
  PRIMARY KEY (cUser_Id, cGroup_Id));

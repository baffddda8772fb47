-- Schema of the DSVDRL database (MariaDB). db.sh loads it; loading it again changes nothing.
CREATE TABLE IF NOT EXISTS BackupGroups (
  Name nvarchar(100) NOT NULL PRIMARY KEY,
  SetID int, VcHost int, ExportHost int, ExportMethod nvarchar(30));
CREATE TABLE IF NOT EXISTS BackupItems (
  ID nvarchar(100) NOT NULL, backupGroup nvarchar(100) NOT NULL, disk nvarchar(50) NOT NULL DEFAULT '',
  datacenter nvarchar(100), maxGen int, sourceHost int,
  PRIMARY KEY (ID, backupGroup, disk));
CREATE TABLE IF NOT EXISTS Hosts (
  CredentialsID int NOT NULL PRIMARY KEY,
  Address nvarchar(100), UserName nvarchar(100), Password varchar(200), IsVirtualCenter bool, IsPhysical bool);
CREATE TABLE IF NOT EXISTS Parameters (
  BackupGroup nvarchar(100) NOT NULL, ExportMethod nvarchar(30) NOT NULL, Name nvarchar(50) NOT NULL, Value nvarchar(200),
  PRIMARY KEY (BackupGroup, ExportMethod, Name));
CREATE TABLE IF NOT EXISTS ExportMethods (Name nvarchar(30) NOT NULL PRIMARY KEY);
CREATE TABLE IF NOT EXISTS MethodParameters (
  ExportMethod nvarchar(30) NOT NULL, ParameterName nvarchar(50) NOT NULL, ParameterValue nvarchar(100) NOT NULL,
  IsDefault bool, IsFreeText bool,
  PRIMARY KEY (ExportMethod, ParameterName, ParameterValue));
CREATE TABLE IF NOT EXISTS MailRecipients (MailAddress nvarchar(100));
CREATE TABLE IF NOT EXISTS MailSettings (
  OutgoingServerAddress nvarchar(100), OutgoingServerPort int, UseSSL bool, UserName nvarchar(100),
  Password varchar(100), SenderAddress nvarchar(100), LogFileDir nvarchar(260));
CREATE TABLE IF NOT EXISTS SmartElements (
  backupgroup nvarchar(100) NOT NULL, type varchar(30) NOT NULL, referenceKey nvarchar(100) NOT NULL,
  PRIMARY KEY (backupgroup, type, referenceKey));
CREATE TABLE IF NOT EXISTS DisabledElements (
  BackupGroup nvarchar(100) NOT NULL, Type varchar(30) NOT NULL DEFAULT '', ReferenceKey nvarchar(50) NOT NULL DEFAULT '',
  PRIMARY KEY (BackupGroup, Type, ReferenceKey));
CREATE TABLE IF NOT EXISTS VcbProxy (
  id int AUTO_INCREMENT UNIQUE, host nvarchar(50) NOT NULL, username nvarchar(30), passphrase nvarchar(30),
  PRIMARY KEY (host));
CREATE TABLE IF NOT EXISTS ProxyGroup (
  id int AUTO_INCREMENT PRIMARY KEY, startIp nvarchar(15) NOT NULL, endIp nvarchar(15) NOT NULL,
  netMask nvarchar(15) DEFAULT '', gateway nvarchar(15) DEFAULT '', network nvarchar(50) NOT NULL, datastore nvarchar(50) NOT NULL);
CREATE TABLE IF NOT EXISTS ProxyGroupEsx (
  proxygroupId int NOT NULL, esxIp nvarchar(100) NOT NULL,
  PRIMARY KEY (esxIp, proxygroupId));
CREATE TABLE IF NOT EXISTS Settings (name nvarchar(30) NOT NULL, value nvarchar(80));
CREATE TABLE IF NOT EXISTS BackupGroupVmIncBroot (
  backupGroup nvarchar(100) NOT NULL, vmValue nvarchar(30) NOT NULL, PathApiFormatted nvarchar(200) NOT NULL,
  PRIMARY KEY (backupGroup, vmValue));
INSERT INTO Settings (name, value) SELECT 'DB_NUMBER', '7' FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM Settings WHERE name = 'DB_NUMBER');

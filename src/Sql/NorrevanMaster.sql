-- The master database: the companies and fiscal years, each with its own company database (DBName).
CREATE DATABASE NorrevanMaster COLLATE SQL_Latin1_General_CP1256_CI_AS;
GO
USE NorrevanMaster;
GO
CREATE TABLE DBMap (
    CompanyID varchar(50) NOT NULL,
    CompanyName varchar(255) NULL,
    FiscalYearID int NOT NULL,
    FiscalYearDesc varchar(50) NULL,
    FiscalYearStartDate varchar(20) NULL,
    FiscalYearEndDate varchar(20) NULL,
    DBName varchar(255) NULL,
    [ReadOnly] bit NOT NULL DEFAULT 0,
    ClientID int NOT NULL,
    MemoryId varchar(50) NULL,
    sandBox_ApiUrl varchar(1000) NULL,
    moadian_ApiUrl varchar(1000) NULL,
    default_ApiUrl varchar(1000) NULL,
    PrivateKeyFileName varchar(1000) NULL,
    CertificatePathFileName varchar(1000) NULL,
    CONSTRAINT PK_DBMap PRIMARY KEY (CompanyID, FiscalYearID, ClientID)
);

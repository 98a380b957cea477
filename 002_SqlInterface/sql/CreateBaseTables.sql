-- Base tables of a new CallerTHipPro database, run once before the first ConnectServer.
-- Only the columns that DatabaseTableUpdateCheck does not add itself; it adds the rest and the other tables.
CREATE TABLE TH_Caller (
    CallerID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    LastName nvarchar(50), FirstName nvarchar(50), Gender tinyint, Birthday datetime2(0), Age smallint,
    Title nvarchar(30), Job nvarchar(75), VIP bit, DataPrivacy bit, Blocked bit, BlockedEndDateTime datetime2(0),
    LastChange datetime2(0), Street nvarchar(255), ZIPID int, CityID int, Email nvarchar(255), Facebook nvarchar(255),
    Twitter nvarchar(255), URL nvarchar(255), LockedUntil datetime2(0), LockedBy nvarchar(50), Remark nvarchar(50),
    IDExtern int, LastChangeExtern datetime2(0),
    Field0 nvarchar(255), Field1 nvarchar(255), Field2 nvarchar(255), Field3 nvarchar(255), Field4 nvarchar(255),
    Field5 bit, Field6 bit, Field7 bit, Field8 bit, Field9 bit,
    SSMA_TimeStamp rowversion NOT NULL);
CREATE TABLE TH_CallHistory (
    CallID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PhoneNumberID int, CallStart datetime2(0), CallEnd datetime2(0), CallState tinyint);
CREATE TABLE TH_PhoneNumber (
    PhoneNumberID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CallerID int, PhoneNumber nvarchar(50), PhoneTypeID int);
CREATE TABLE TH_PhoneType (
    PhoneTypeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PhoneType nvarchar(20));
CREATE TABLE TH_History (
    HistoryID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CallerID int, EntryDateTime datetime2(0), Prize nvarchar(150), SSMA_TimeStamp rowversion NOT NULL);
CREATE TABLE TH_SQLQuery (
    SQLID int IDENTITY(1,1) NOT NULL PRIMARY KEY);
CREATE TABLE TH_PreselectedLine (
    ListID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ListName nvarchar(100), ListDate datetime2(0), ListDescription nvarchar(255),
    Channel1 int, Channel2 int, Channel3 int, Channel4 int, Channel5 int, Channel6 int, Channel7 int, Channel8 int,
    Channel9 int, Channel10 int, Channel11 int, Channel12 int, Channel13 int, Channel14 int, Channel15 int, Channel16 int);
CREATE TABLE TH_City (
    CityID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    City nvarchar(150), AreaCodeID int);
CREATE TABLE TH_Country (
    CountryCodeID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Country nvarchar(100), CountryCode nvarchar(10) NOT NULL, CountryShort nvarchar(5));
CREATE TABLE TH_CallerFlags (
    FlagID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CallerID int, Marker1 bit, Marker2 bit, MarkerState smallint, SSMA_TimeStamp rowversion NOT NULL);
CREATE TABLE TH_Group (
    GroupID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CallerID int);
CREATE TABLE TH_Competetion (
    CompetitionID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description nvarchar(255), Prize nvarchar(150), PrizeValue money, PrizeQuantity smallint, CountAvailable smallint,
    RadioProgram nvarchar(150), ResponsiblePerson nvarchar(150), Hide bit, SSMA_TimeStamp rowversion NOT NULL);
INSERT INTO TH_PhoneType (PhoneType) VALUES (N'Private'), (N'Mobile'), (N'Business');
INSERT INTO TH_Country (Country, CountryCode, CountryShort) VALUES (N'Deutschland', N'+49', N'DE'), (N'Österreich', N'+43', N'AT'), (N'Schweiz', N'+41', N'CH');

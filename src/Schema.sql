-- Vault database schema for SQL Server: one table per entity in DataAccess, keys without
-- foreign key constraints (the links form cycles), and the two seeded workflow states.

CREATE TABLE dbo.LibUsers (
	UserID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DomainUserName NVARCHAR(256) NULL,
	UserName NVARCHAR(256) NULL,
	DisplayName NVARCHAR(256) NULL,
	UserPrincipalName NVARCHAR(256) NULL
);

CREATE TABLE dbo.LibClients (
	ClientID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Domain NVARCHAR(256) NULL,
	IPAddress NVARCHAR(64) NULL,
	Name NVARCHAR(256) NULL,
	Workgroup NVARCHAR(256) NULL
);

CREATE TABLE dbo.LibFileStates (
	FileStateID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name NVARCHAR(256) NULL,
	IsPublished BIT NOT NULL
);

CREATE TABLE dbo.LibActions (
	ActionID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Code NVARCHAR(16) NULL,
	ResourceID NVARCHAR(64) NULL,
	Description NVARCHAR(256) NULL
);

CREATE TABLE dbo.LibFileNodes (
	NodeID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	IsDeleted BIT NOT NULL,
	IsDirectory BIT NOT NULL,
	IsVisible BIT NOT NULL,
	LockUserID INT NULL,
	Name NVARCHAR(256) NULL,
	ParentID INT NOT NULL
);

CREATE TABLE dbo.LibItems (
	ItemID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	NodeID INT NOT NULL,
	HeadRevisionID INT NULL,
	LastTransactionID INT NULL,
	CreatedDateTime BIGINT NOT NULL,
	IsInDraft BIT NOT NULL
);

CREATE TABLE dbo.LibItemPreviews (
	PreviewID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Data VARBINARY(MAX) NULL
);

CREATE TABLE dbo.LibItemRevisions (
	RevisionID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ItemID INT NOT NULL,
	RevisionNumber INT NOT NULL,
	StateID INT NOT NULL,
	TransactionID INT NULL,
	PreviewID INT NULL,
	Size INT NOT NULL,
	Data VARBINARY(MAX) NULL
);

CREATE TABLE dbo.LibItemTransactions (
	TransactionID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ItemID INT NOT NULL,
	NodeID INT NOT NULL,
	RevisionID INT NOT NULL,
	StateID INT NOT NULL,
	ActionID INT NOT NULL,
	ClientID INT NOT NULL,
	UserID INT NOT NULL,
	ParentTransactionID INT NULL,
	TransactionNumber INT NOT NULL,
	Comment NVARCHAR(MAX) NULL,
	TransactionDateTime BIGINT NOT NULL,
	TransactionTimeLocal BIGINT NOT NULL
);

INSERT INTO dbo.LibFileStates (Name, IsPublished) VALUES (N'Unpublished', 0);
INSERT INTO dbo.LibFileStates (Name, IsPublished) VALUES (N'Published', 1);

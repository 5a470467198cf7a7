-- The table and stored procedure in which HodHodSmsManager.SendSms records the ref id of each send.
CREATE TABLE dbo.HodHodSendSmsRefIds
(
    Id INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    RefId NVARCHAR(50) NOT NULL,
    CreatedAt DATETIME2 NOT NULL DEFAULT SYSDATETIME()
);
GO

CREATE PROCEDURE dbo.uspHodHodSendSmsRefIds_Insert
    @refId NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.HodHodSendSmsRefIds (RefId) VALUES (@refId);
END
GO

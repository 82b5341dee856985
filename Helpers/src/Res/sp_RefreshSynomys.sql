CREATE PROCEDURE sp_RefreshSynomys
AS
BEGIN
	SET NOCOUNT ON
	DECLARE @sql nvarchar(max) = N''
	SELECT @sql = @sql + N'DROP SYNONYM ' + QUOTENAME(SCHEMA_NAME(schema_id)) + N'.' + QUOTENAME(name) + N'; '
		+ N'CREATE SYNONYM ' + QUOTENAME(SCHEMA_NAME(schema_id)) + N'.' + QUOTENAME(name) + N' FOR ' + base_object_name + N'; '
	FROM sys.synonyms
	EXEC sp_executesql @sql
END

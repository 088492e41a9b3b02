-- Runs a statement that the TPS service hands on (VAimProcessInfo.GetOutDataXml → queryDataFromSP) and returns its rows.
create procedure cli_atoinfo_sp @sql nvarchar(4000) as
exec(@sql)

-- Database upgrade script of the application service, embedded in its assembly: it brings the
-- database to the schema version this service needs, which SystemManager reads from the
-- ver_database assignment below.
UPDATE ZVersion SET ver_database = '999.999.999'
GO

-- Stand-in for the database procedure: the database's tables and views with their columns and types, for building
-- queries (QueryManager.GetLmObjects).
SELECT m.name AS object_name, m.type AS object_type, c.name AS column_name, c.type AS data_type
FROM sqlite_master m JOIN pragma_table_info(m.name) c
WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite%'
ORDER BY m.name, c.cid;

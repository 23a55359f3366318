-- Stand-in for the database procedure: the columns of a table (name, type, size from the type, nullability), e.g. for
-- the length of a note.
-- @p_table varchar
SELECT name AS column_name, type AS data_type,
  CASE WHEN instr(type, '(') > 0 THEN CAST(substr(type, instr(type, '(') + 1) AS int) END AS max_length,
  CASE WHEN "notnull" = 1 THEN 'N' ELSE 'Y' END AS is_nullable
FROM pragma_table_info(@p_table) ORDER BY cid;

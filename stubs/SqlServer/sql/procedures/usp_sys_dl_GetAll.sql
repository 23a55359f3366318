-- Stand-in for the database procedure: every distribution list entry, by type and user, at most p_max_records.
-- @p_max_records int
SELECT * FROM Distribution_List ORDER BY dl_type, dl_userid, dl_ID LIMIT @p_max_records;

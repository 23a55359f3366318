-- Stand-in for the database procedure: the distribution list of message type p_dl_type, by user, at most
-- p_max_records entries.
-- @p_dl_type varchar
-- @p_max_records int
SELECT * FROM Distribution_List WHERE dl_type = @p_dl_type ORDER BY dl_userid, dl_ID LIMIT @p_max_records;

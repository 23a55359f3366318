-- Stand-in for the database function: the position (1-based, 0 when absent) of p_value as a whole item of
-- the p_delimiter-separated list p_list; the matter searches grant a security level when it is in the
-- user's list.
-- @p_value varchar
-- @p_list varchar
-- @p_delimiter varchar
SELECT instr(@p_delimiter || ifnull(@p_list, '') || @p_delimiter, @p_delimiter || ifnull(@p_value, '') || @p_delimiter)

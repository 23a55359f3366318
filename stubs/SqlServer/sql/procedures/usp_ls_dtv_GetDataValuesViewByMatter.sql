-- Stand-in for the database procedure: the data values of a matter, at most p_max_records of them.
-- @p_dtv_matter int
-- @p_max_records int
SELECT * FROM ls_DataValues WHERE dtv_matter = @p_dtv_matter ORDER BY dtv_data_type, dtv_value LIMIT @p_max_records;

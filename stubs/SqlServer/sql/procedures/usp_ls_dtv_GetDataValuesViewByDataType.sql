-- Stand-in for the database procedure: a matter's data values of one data type, by value, at most p_max_records.
-- @p_dtv_matter int
-- @p_dtv_data_type varchar
-- @p_max_records int
SELECT * FROM ls_DataValues WHERE dtv_matter = @p_dtv_matter AND dtv_data_type = @p_dtv_data_type
ORDER BY dtv_value, dtv_id LIMIT @p_max_records;

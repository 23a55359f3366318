-- Stand-in for the database procedure: the data types of a matter, at most p_max_records of them.
-- @p_dt_matter int
-- @p_max_records int
SELECT * FROM ls_DataTypes WHERE dt_matter = @p_dt_matter ORDER BY dt_data_type LIMIT @p_max_records;

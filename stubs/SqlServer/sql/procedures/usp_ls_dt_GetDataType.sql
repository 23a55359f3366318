-- Stand-in for the database procedure: a matter's data type with that code (DataTypeDataSet.DataTypes).
-- @p_dt_matter int
-- @p_dt_data_type varchar
SELECT * FROM ls_DataTypes WHERE dt_matter = @p_dt_matter AND dt_data_type = @p_dt_data_type;

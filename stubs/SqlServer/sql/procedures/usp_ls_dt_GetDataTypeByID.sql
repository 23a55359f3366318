-- Stand-in for the database procedure: one data type (DataTypeDataSet.DataTypes).
-- @p_dt_id int
SELECT * FROM ls_DataTypes WHERE dt_id = @p_dt_id;

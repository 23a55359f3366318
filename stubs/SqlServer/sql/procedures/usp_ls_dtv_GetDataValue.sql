-- Stand-in for the database procedure: one data value (DataValueViewDataSet.DataValues).
-- @p_dtv_id int
SELECT * FROM ls_DataValues WHERE dtv_id = @p_dtv_id;

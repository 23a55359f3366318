-- Stand-in for the database procedure: one related data value (RelatedDataDataSet.RelatedData).
-- @p_rdv_id int
SELECT * FROM ls_RelatedData WHERE rdv_id = @p_rdv_id;

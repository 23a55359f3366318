-- Stand-in for the database procedure: the data values related to a parent data value.
-- @p_rdv_parent int
SELECT * FROM ls_RelatedData WHERE rdv_parent = @p_rdv_parent ORDER BY rdv_id;

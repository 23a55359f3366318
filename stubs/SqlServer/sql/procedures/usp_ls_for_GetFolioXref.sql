-- Stand-in for the database procedure: one cross-reference between folios (RelatedFolioDataSet.RelatedFolio).
-- @p_for_id int
SELECT * FROM ls_RelatedFolios WHERE for_id = @p_for_id;

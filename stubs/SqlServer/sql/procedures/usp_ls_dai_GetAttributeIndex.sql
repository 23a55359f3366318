-- Stand-in for the database procedure: one attribute index (AttributeIndexViewDataSet.AttributeIndexes).
-- @p_dai_ID int
SELECT * FROM ls_AttributeIndexes WHERE dai_id = @p_dai_ID;

-- Stand-in for the database procedure: the attribute indexes of a folio within a matter.
-- @p_dai_matter int
-- @p_dai_folio_no int
SELECT * FROM ls_AttributeIndexes WHERE dai_matter = @p_dai_matter AND dai_folio_no = @p_dai_folio_no ORDER BY dai_id;

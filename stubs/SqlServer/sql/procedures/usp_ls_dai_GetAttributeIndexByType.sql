-- Stand-in for the database procedure: the attribute indexes of a folio within a matter on one indexed field
-- (p_dai_field_id, e.g. 'FA' authors) of one data type (p_dai_data_type, e.g. 'EN' entity names).
-- @p_dai_matter int
-- @p_dai_folio_no int
-- @p_dai_field_id varchar
-- @p_dai_data_type varchar
SELECT * FROM ls_AttributeIndexes
WHERE dai_matter = @p_dai_matter AND dai_folio_no = @p_dai_folio_no AND dai_field_id = @p_dai_field_id AND dai_data_type = @p_dai_data_type
ORDER BY dai_id;

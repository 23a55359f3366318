-- Stand-in for the database procedure: a matter's folios indexed (ls_AttributeIndexes) on field p_dai_field_id with
-- data value p_dai_dv_id of data type p_dai_data_type, whose document date lies between p_date_from and p_date_to
-- (the two dates included when p_include is 'Y'), by date; those of no security level, a level among p_sec_levels,
-- or the private level '$' of folios p_act_user entered; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_dai_field_id varchar
-- @p_dai_data_type varchar
-- @p_dai_dv_id int
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_include varchar
-- @p_sec_levels varchar
-- @p_act_user varchar
-- @p_max_records int
SELECT f.* FROM ls_Folios f
WHERE f.lfo_matter = @p_lfo_matter
  AND EXISTS (SELECT 1 FROM ls_AttributeIndexes a WHERE a.dai_matter = f.lfo_matter AND a.dai_folio_no = f.folio_no
    AND a.dai_field_id = @p_dai_field_id AND a.dai_data_type = @p_dai_data_type AND a.dai_dv_id = @p_dai_dv_id)
  AND (CASE WHEN @p_include = 'Y' THEN f.lfo_date_crt >= @p_date_from AND f.lfo_date_crt <= @p_date_to
    ELSE f.lfo_date_crt > @p_date_from AND f.lfo_date_crt < @p_date_to END)
  AND (ifnull(f.lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.lfo_sec_level || ',') > 0
    OR (f.lfo_sec_level = '$' AND upper(f.lfo_ins_user) = upper(@p_act_user)))
ORDER BY f.lfo_date_crt, f.lfo_document_no, f.folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

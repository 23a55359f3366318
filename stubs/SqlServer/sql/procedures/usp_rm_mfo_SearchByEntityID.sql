-- Stand-in for the database procedure: the folios of entity p_entity_id: those of the entity's own file (file
-- indicator 'C', its cm_file_no) and of its matters, newest first; p_max_records 0 gives all (FoliosDataSet.Folios).
-- Only folios the user may see: no security level, a level among p_sec_levels (comma-separated), or '$' when
-- p_userid wrote it.
-- @p_entity_id varchar
-- @p_sec_levels varchar
-- @p_userid varchar
-- @p_max_records int
SELECT f.* FROM vw_Folios f
WHERE ((f.mfo_file_ind = 'C' AND f.mfo_matter IN (SELECT cm_file_no FROM Client WHERE cm_client_no = @p_entity_id))
    OR (f.mfo_file_ind = 'M' AND f.mfo_matter IN (SELECT cma_matter FROM Matter WHERE cma_client = @p_entity_id)))
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

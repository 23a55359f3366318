-- Stand-in for the database procedure: the templates and branded variants whose document store ids
-- (w_prec_dms_id: the id, or 'B-' and the variant's id) are in the comma-separated list p_ids, at most
-- p_max_records (0 for all).
-- @p_ids varchar
-- @p_max_records int = 0
SELECT * FROM Precedent_Reg_Search WHERE instr(',' || replace(@p_ids, ' ', '') || ',', ',' || w_prec_dms_id || ',') > 0
ORDER BY pre_type, w_isbranded, prb_brand LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

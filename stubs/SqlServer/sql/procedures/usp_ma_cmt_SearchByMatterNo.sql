-- Stand-in for the database procedure: the transit register entries of a matter by register number (at most
-- p_max_records; 0 no limit).
-- @p_cmt_matter int
-- @p_max_records int = 0
SELECT * FROM Transit_Reg WHERE cmt_matter = @p_cmt_matter ORDER BY cmt_mrn, cmt_id
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

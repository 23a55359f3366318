-- Stand-in for the database procedure: the GL transactions of one journal, in the order they were posted; an archive
-- search (p_archive_ind 'Y') keeps to the year p_ybd.
-- @p_archive_ind varchar
-- @p_jrnl_no varchar
-- @p_ybd datetime
-- @p_max_records int
SELECT * FROM gl_history WHERE glf_jrnl_no = @p_jrnl_no AND (ifnull(@p_archive_ind, 'N') <> 'Y' OR date(glf_ybd) = date(@p_ybd))
ORDER BY glf_br_trans_no, glf_ID LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

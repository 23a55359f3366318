-- Stand-in for the database procedure: the stored files p_user changed last, latest first; p_max_records 0
-- gives all (DmsDataSet.FolioDocument).
-- @p_user varchar
-- @p_max_records int
SELECT d.* FROM vw_FolioDocument d
WHERE upper(d.fs_act_user) = upper(@p_user)
ORDER BY d.fs_act_date DESC, d.fs_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

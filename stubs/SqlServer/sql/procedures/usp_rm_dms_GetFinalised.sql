-- Stand-in for the database procedure: the stored files p_user finalised (status 'Z') from p_from_date on,
-- latest first; p_max_records 0 gives all (DmsDataSet.FolioDocument).
-- @p_user varchar
-- @p_from_date datetime
-- @p_max_records int
SELECT d.* FROM vw_FolioDocument d
WHERE d.fs_status = 'Z' AND upper(d.fs_act_user) = upper(@p_user) AND d.fs_act_date >= @p_from_date
ORDER BY d.fs_act_date DESC, d.fs_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

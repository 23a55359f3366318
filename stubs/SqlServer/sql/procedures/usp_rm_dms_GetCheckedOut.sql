-- Stand-in for the database procedure: the stored files checked out to p_user, latest check-out first;
-- p_max_records 0 gives all (DmsDataSet.FolioDocument).
-- @p_user varchar
-- @p_max_records int
SELECT d.* FROM vw_FolioDocument d
WHERE upper(d.fes_holder) = upper(@p_user)
ORDER BY d.fes_date DESC, d.fs_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: one stored file with its check-out and folio, whoever asks
-- (DmsDataSet.FolioDocument).
-- @p_fs_id int
SELECT d.* FROM vw_FolioDocument d
WHERE d.fs_id = @p_fs_id
ORDER BY d.fs_id;

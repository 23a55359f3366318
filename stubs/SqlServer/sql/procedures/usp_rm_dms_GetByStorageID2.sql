-- Stand-in for the database procedure: one stored file with its check-out and folio (DmsDataSet.FolioDocument).
-- Only files of folios the user may see: no security level, a level among p_sec_levels (comma-separated), or
-- '$' when p_userid wrote the folio.
-- @p_fs_id int
-- @p_userid varchar
-- @p_sec_levels varchar
SELECT d.* FROM vw_FolioDocument d
WHERE d.fs_id = @p_fs_id
  AND (ifnull(d.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || d.mfo_sec_level || ',') > 0
    OR (d.mfo_sec_level = '$' AND upper(d.mfo_author) = upper(@p_userid)))
ORDER BY d.fs_id;

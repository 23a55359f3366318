-- Stand-in for the database procedure: one archive action (FoliosDataSet.FoliosArch) with the stored file it is
-- for; no row for an unknown one.
-- @p_fa_id int
SELECT a.*, s.fs_folio_no, s.fs_server, s.fs_file_name FROM FoliosArch a LEFT JOIN Folios_Storage s ON s.fs_id = a.fa_fs_id
WHERE a.fa_id = @p_fa_id;

-- Stand-in for the database procedure: the archive actions of kind p_action that p_login_user has carried out
-- (an outcome is recorded), with the stored file each was for.
-- @p_login_user varchar
-- @p_action varchar
SELECT a.*, s.fs_folio_no, s.fs_server, s.fs_file_name FROM FoliosArch a LEFT JOIN Folios_Storage s ON s.fs_id = a.fa_fs_id
WHERE a.fa_action = @p_action AND a.fa_status IS NOT NULL AND upper(a.fa_act_user) = upper(@p_login_user)
ORDER BY a.fa_id;

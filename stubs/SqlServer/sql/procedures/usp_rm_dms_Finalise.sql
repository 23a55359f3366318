-- Stand-in for the database procedure: finalises a stored file (p_fs_status 'Z') or cancels that ('') as
-- p_login_user; error 50000 for an unknown one.
-- @p_fs_id int
-- @p_login_user varchar
-- @p_fs_status varchar
SELECT 'Folio attachment ' || @p_fs_id || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Folios_Storage WHERE fs_id = @p_fs_id);
UPDATE Folios_Storage SET fs_status = @p_fs_status, fs_act_user = @p_login_user,
  fs_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
    ifnull(strftime('%Y-%m-%d %H:%M:%S.000', fs_act_date, '+1 second'), ''))
WHERE fs_id = @p_fs_id;

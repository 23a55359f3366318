-- Stand-in for the database procedure: records the outcome of archive action p_fa_id as p_login_user:
-- p_attempt_failed 'Passed' (the file now lies at p_new_locator, which its storage record takes) or 'Failed'.
-- Error 50000 for an unknown action.
-- @p_login_user varchar
-- @p_fa_id int
-- @p_new_locator varchar
-- @p_attempt_failed varchar
SELECT 'Archive action ' || @p_fa_id || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM FoliosArch WHERE fa_id = @p_fa_id);
UPDATE FoliosArch SET fa_status = @p_attempt_failed, fa_new_locator = @p_new_locator, fa_act_user = @p_login_user,
  fa_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE fa_id = @p_fa_id;
UPDATE Folios_Storage SET fs_locator = @p_new_locator, fs_act_user = @p_login_user,
  fs_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
    ifnull(strftime('%Y-%m-%d %H:%M:%S.000', fs_act_date, '+1 second'), ''))
WHERE @p_attempt_failed = 'Passed' AND fs_id = (SELECT fa_fs_id FROM FoliosArch WHERE fa_id = @p_fa_id);

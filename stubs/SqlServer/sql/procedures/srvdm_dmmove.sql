-- Stand-in for the database procedure: moves the documents of document server w_ds_from whose files lie under
-- folder w_from to server w_ds_to (a document server, Parameters type DS: error 50000 if not) and folder w_to:
-- each such stored file (Folios_Storage) gets the new server and its path with w_to in place of w_from; folios
-- archived under w_from_archive (when given) get w_to_archive in its place. Returns one line that says how many
-- stored files were moved.
-- @w_from varchar
-- @w_to varchar
-- @w_from_archive varchar
-- @w_to_archive varchar
-- @w_ds_from varchar
-- @w_ds_to varchar
-- @w_login_user varchar
SELECT 'Document server ' || ifnull(@w_ds_to, '') || ' is not defined.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE Par_Type = 'DS' AND Par_Code = @w_ds_to);
SELECT count(*) AS "@moved" FROM Folios_Storage WHERE fs_server = @w_ds_from AND substr(fs_locator, 1, length(@w_from)) = @w_from;
UPDATE Folios_Storage SET fs_server = @w_ds_to, fs_locator = @w_to || substr(fs_locator, length(@w_from) + 1),
  fs_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), fs_act_user = @w_login_user
WHERE fs_server = @w_ds_from AND substr(fs_locator, 1, length(@w_from)) = @w_from;
UPDATE Matter_Folios SET mfo_archive_directory = @w_to_archive || substr(mfo_archive_directory, length(@w_from_archive) + 1)
WHERE ifnull(@w_from_archive, '') <> '' AND substr(mfo_archive_directory, 1, length(@w_from_archive)) = @w_from_archive;
SELECT @moved || ' document(s) moved from ' || ifnull(@w_ds_from, '') || ' to ' || @w_ds_to || '.' AS result;

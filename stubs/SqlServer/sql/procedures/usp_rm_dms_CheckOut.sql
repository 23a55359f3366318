-- Stand-in for the database procedure: checks a stored file out to p_holder at p_file_name ('[MACHINE]path') as
-- file type p_type, returning the check-out date. Error 50000 for an unknown file, a finalised one (status 'Z') or
-- one checked out to someone else.
-- @p_holder varchar
-- @p_fs_id int
-- @p_type varchar
-- @p_file_name varchar
-- @p_act_date datetime OUTPUT
-- @p_act_user varchar
SELECT 'Folio attachment ' || @p_fs_id || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Folios_Storage WHERE fs_id = @p_fs_id);
SELECT 'The folio attachment is finalised.' AS "@error" FROM Folios_Storage WHERE fs_id = @p_fs_id AND fs_status = 'Z';
SELECT 'The folio attachment is checked out to ' || fes_holder || '.' AS "@error" FROM Folios_Storage
WHERE fs_id = @p_fs_id AND ifnull(fes_holder, '') <> '' AND upper(fes_holder) <> upper(@p_holder);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@p_act_date";
UPDATE Folios_Storage SET fes_holder = @p_holder, fes_location = @p_file_name, fes_type = @p_type, fes_date = @p_act_date,
  fs_act_user = @p_act_user
WHERE fs_id = @p_fs_id;

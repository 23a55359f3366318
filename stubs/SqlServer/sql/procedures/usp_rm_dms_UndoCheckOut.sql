-- Stand-in for the database procedure: undoes the check-out of a stored file, leaving it as it was. Error 50000
-- when it is not checked out.
-- @p_fs_id int
-- @p_fs_act_user varchar
SELECT 'The folio attachment is not checked out.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Folios_Storage WHERE fs_id = @p_fs_id AND ifnull(fes_holder, '') <> '');
UPDATE Folios_Storage SET fes_holder = NULL, fes_location = NULL, fes_type = NULL, fes_date = NULL WHERE fs_id = @p_fs_id;

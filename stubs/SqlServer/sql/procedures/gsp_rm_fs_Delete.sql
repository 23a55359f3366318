-- Stand-in for the database procedure: deletes one stored file's record if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_fs_act_date datetime
-- @p_fs_act_user varchar
-- @p_fs_id int
SELECT 'The folio attachment was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Folios_Storage WHERE fs_id = @p_fs_id AND fs_act_date = @p_fs_act_date);
DELETE FROM Folios_Storage WHERE fs_id = @p_fs_id;

-- Stand-in for the database procedure: deletes one folio with its stored files' records if its action date is
-- still the one read (error 50000 if not).
-- @p_action varchar
-- @p_folio_no int
-- @p_mfo_act_date datetime
-- @p_mfo_act_user varchar
SELECT 'The folio was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Folios WHERE Folio_No = @p_folio_no AND mfo_act_date = @p_mfo_act_date);
DELETE FROM Folios_Storage WHERE fs_folio_no = @p_folio_no;
DELETE FROM Matter_Folios WHERE Folio_No = @p_folio_no;

-- Stand-in for the database procedure: deletes one folio if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_lfo_act_user varchar
-- @p_lfo_act_date datetime OUTPUT
-- @p_folio_no int
SELECT 'The folio was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_Folios WHERE folio_no = @p_folio_no AND lfo_act_date = @p_lfo_act_date);
DELETE FROM ls_Folios WHERE folio_no = @p_folio_no;

-- Stand-in for the database procedure: deletes the draft bill of a matter if its action date is still the one
-- read; error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_mdb_act_date datetime
-- @p_mdb_act_user varchar
-- @p_mdb_matter_no int
SELECT 'The draft bill was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM DraftBill WHERE mdb_matter_no = @p_mdb_matter_no AND (@p_mdb_act_date IS NULL OR mdb_act_date = @p_mdb_act_date));
DELETE FROM DraftBill WHERE mdb_matter_no = @p_mdb_matter_no;

-- Stand-in for the database procedure: deletes one new-client enquiry, with its attribute values, if its
-- action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_nce_act_date datetime
-- @p_nce_act_user varchar
-- @p_nce_id int
SELECT 'The enquiry was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM NewClient WHERE nce_id = @p_nce_id AND nce_act_date = @p_nce_act_date);
DELETE FROM Matter_Att_Values WHERE ma_file_ind = 'Q' AND ma_matter = (SELECT nce_enq_no FROM NewClient WHERE nce_id = @p_nce_id);
DELETE FROM NewClient WHERE nce_id = @p_nce_id;

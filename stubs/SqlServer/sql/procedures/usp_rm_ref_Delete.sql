-- Stand-in for the database procedure: deletes one file referral (and its unread marks) if its action date is
-- still the one read (error 50000 if not).
-- @p_action varchar
-- @p_ref_act_date datetime
-- @p_ref_act_user varchar
-- @p_ref_id int
SELECT 'The file referral was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM File_Referrals WHERE ref_id = @p_ref_id AND ref_act_date = @p_ref_act_date);
DELETE FROM File_Referrals_Unread WHERE refu_ref_id = @p_ref_id;
DELETE FROM File_Referrals WHERE ref_id = @p_ref_id;

-- Stand-in for the database procedure: one file referral (no row for an unknown id).
-- @p_ref_id int
SELECT * FROM File_Referrals WHERE ref_id = @p_ref_id;

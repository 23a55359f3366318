-- Stand-in for the database procedure: one estimated disbursement by its id.
-- @p_mde_id int
SELECT * FROM Matter_Est_Disbursements WHERE mde_id = @p_mde_id;

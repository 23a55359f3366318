-- Stand-in for the database procedure: the audit trail of the referrals of file (p_ref_file_ind, p_ref_file_no), as
-- usp_rm_ref_Update and usp_rm_ref_Delete record it (AuditTrail, table File_Referrals, keyed 'ind/no'), newest change
-- first. p_ref_act_user is the user asking.
-- @p_ref_act_user varchar
-- @p_ref_file_ind varchar
-- @p_ref_file_no varchar
SELECT * FROM AuditTrail WHERE at_table = 'File_Referrals' AND at_key = @p_ref_file_ind || '/' || @p_ref_file_no
ORDER BY at_date DESC, at_audit_id DESC;

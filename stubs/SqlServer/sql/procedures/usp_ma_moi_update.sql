-- Stand-in for the database procedure: updates a bill (p_moi_id) with the values sent, if the action date sent (when
-- one is sent) is still its own (error 50000 if not, or for an unknown bill).
-- @p_moi_act_date datetime
-- @p_moi_act_user varchar
-- @p_moi_amounts_1 decimal
-- @p_moi_amounts_2 decimal
-- @p_moi_amounts_3 decimal
-- @p_moi_balance decimal
-- @p_moi_billing_entity varchar
-- @p_moi_cr_date datetime
-- @p_moi_credits_1 decimal
-- @p_moi_credits_2 decimal
-- @p_moi_credits_3 decimal
-- @p_moi_date datetime
-- @p_moi_deb_ac varchar
-- @p_moi_gst_amount decimal
-- @p_moi_gst_credit decimal
-- @p_moi_id int
-- @p_moi_int_date datetime
-- @p_moi_matter int
-- @p_moi_notice_amount decimal
-- @p_moi_notice_date datetime
-- @p_moi_notice_no int
-- @p_moi_payment_remarks varchar
-- @p_moi_ref_no varchar
-- @p_moi_status varchar
-- @p_moi_status_date datetime
-- @p_moi_total_credits decimal
-- @p_moi_total_debits decimal
-- @p_moi_trf_matter int
SELECT 'The bill was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM OpenItem WHERE moi_id = @p_moi_id AND (@p_moi_act_date IS NULL OR moi_act_date = @p_moi_act_date));
UPDATE OpenItem SET moi_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), moi_act_user = @p_moi_act_user,
  moi_amounts_1 = @p_moi_amounts_1, moi_amounts_2 = @p_moi_amounts_2, moi_amounts_3 = @p_moi_amounts_3, moi_balance = @p_moi_balance,
  moi_billing_entity = @p_moi_billing_entity, moi_cr_date = @p_moi_cr_date, moi_credits_1 = @p_moi_credits_1, moi_credits_2 = @p_moi_credits_2,
  moi_credits_3 = @p_moi_credits_3, moi_date = @p_moi_date, moi_deb_ac = @p_moi_deb_ac, moi_gst_amount = @p_moi_gst_amount,
  moi_gst_credit = @p_moi_gst_credit, moi_int_date = @p_moi_int_date, moi_matter = @p_moi_matter, moi_notice_amount = @p_moi_notice_amount,
  moi_notice_date = @p_moi_notice_date, moi_notice_no = @p_moi_notice_no, moi_payment_remarks = @p_moi_payment_remarks,
  moi_ref_no = @p_moi_ref_no, moi_status = @p_moi_status, moi_status_date = @p_moi_status_date, moi_total_credits = @p_moi_total_credits,
  moi_total_debits = @p_moi_total_debits, moi_trf_matter = @p_moi_trf_matter
WHERE moi_id = @p_moi_id;

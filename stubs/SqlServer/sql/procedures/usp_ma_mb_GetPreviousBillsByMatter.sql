-- Stand-in for the database procedure: the bills of a matter, latest first (at most p_max_records; 0 no limit):
-- number, date, debtor, what each billed (fees, disbursements, GST, total), what was paid and what is owed.
-- @p_matter int
-- @p_max_records int = 0
SELECT moi_ref_no, moi_date, moi_billing_entity, moi_amounts_1 AS fees, moi_amounts_2 AS disbursements, moi_gst_amount AS gst,
  moi_total_debits AS total, moi_total_credits AS paid, moi_balance AS balance, moi_status
FROM OpenItem WHERE moi_matter = @p_matter
ORDER BY moi_date DESC, moi_id DESC
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

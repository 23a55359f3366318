-- Stand-in for the database procedure: entities matching every field of the search form that is given (an empty
-- value, or credit limits both 0, match all), with their ids, names, type, phone, e-mail and suburb, by name, at most
-- p_max_records (0: all).
-- @p_cm_type varchar
-- @p_cm_title1 varchar
-- @p_cm_firm_classification varchar
-- @p_cm_acn varchar
-- @p_cm_abn varchar
-- @p_cm_refer_type varchar
-- @p_cm_refer_by varchar
-- @p_cm_dx_no varchar
-- @p_cm_dx_town varchar
-- @p_cm_db_acct varchar
-- @p_cm_db_name varchar
-- @p_cm_db_br varchar
-- @p_cm_db_bank varchar
-- @p_cm_credit_limitf decimal
-- @p_cm_credit_limitt decimal
-- @p_cm_credit_status varchar
-- @p_cm_credit_terms varchar
-- @p_cm_scale varchar
-- @p_cm_statement varchar
-- @p_cm_allow_matters varchar
-- @p_cm_def_gl_acct varchar
-- @p_cm_bypass_overdue varchar
-- @p_cm_gst_exempt varchar
-- @p_cm_retain_flag varchar
-- @p_cm_alert_flag varchar
-- @p_cm_office varchar
-- @p_cm_website varchar
-- @p_cm_customer_no varchar
-- @p_max_records int
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb
FROM Client c
WHERE (ifnull(@p_cm_type, '') = '' OR c.cm_type = @p_cm_type)
  AND (ifnull(@p_cm_title1, '') = '' OR c.cm_title1 = @p_cm_title1)
  AND (ifnull(@p_cm_firm_classification, '') = '' OR c.cm_firm_classification = @p_cm_firm_classification)
  AND (ifnull(@p_cm_acn, '') = '' OR c.cm_acn = @p_cm_acn)
  AND (ifnull(@p_cm_abn, '') = '' OR c.cm_abn = @p_cm_abn)
  AND (ifnull(@p_cm_refer_type, '') = '' OR c.cm_refer_type = @p_cm_refer_type)
  AND (ifnull(@p_cm_refer_by, '') = '' OR c.cm_refer_by = @p_cm_refer_by)
  AND (ifnull(@p_cm_dx_no, '') = '' OR c.cm_dx_no = @p_cm_dx_no)
  AND (ifnull(@p_cm_dx_town, '') = '' OR c.cm_dx_town = @p_cm_dx_town)
  AND (ifnull(@p_cm_db_acct, '') = '' OR c.cm_db_acct = @p_cm_db_acct)
  AND (ifnull(@p_cm_db_name, '') = '' OR c.cm_db_name = @p_cm_db_name)
  AND (ifnull(@p_cm_db_br, '') = '' OR c.cm_db_br = @p_cm_db_br)
  AND (ifnull(@p_cm_db_bank, '') = '' OR c.cm_db_bank = @p_cm_db_bank)
  AND (ifnull(@p_cm_credit_limitf, 0) = 0 AND ifnull(@p_cm_credit_limitt, 0) = 0
    OR CAST(ifnull(nullif(c.cm_credit_limit, ''), '0') AS real) BETWEEN @p_cm_credit_limitf AND @p_cm_credit_limitt)
  AND (ifnull(@p_cm_credit_status, '') = '' OR c.cm_credit_status = @p_cm_credit_status)
  AND (ifnull(@p_cm_credit_terms, '') = '' OR c.cm_credit_terms = @p_cm_credit_terms)
  AND (ifnull(@p_cm_scale, '') = '' OR c.cm_scale = @p_cm_scale)
  AND (ifnull(@p_cm_statement, '') = '' OR c.cm_statement = @p_cm_statement)
  AND (ifnull(@p_cm_allow_matters, '') = '' OR c.cm_allow_matters = @p_cm_allow_matters)
  AND (ifnull(@p_cm_def_gl_acct, '') = '' OR c.cm_def_gl_acct = @p_cm_def_gl_acct)
  AND (ifnull(@p_cm_bypass_overdue, '') = '' OR c.cm_bypass_overdue = @p_cm_bypass_overdue)
  AND (ifnull(@p_cm_gst_exempt, '') = '' OR c.cm_gst_exempt = @p_cm_gst_exempt)
  AND (ifnull(@p_cm_retain_flag, '') = '' OR c.cm_retain_flag = @p_cm_retain_flag)
  AND (ifnull(@p_cm_alert_flag, '') = '' OR c.cm_alert_flag = @p_cm_alert_flag)
  AND (ifnull(@p_cm_office, '') = '' OR c.cm_office = @p_cm_office)
  AND (ifnull(@p_cm_website, '') = '' OR c.cm_website = @p_cm_website)
  AND (ifnull(@p_cm_customer_no, '') = '' OR c.cm_customer_no = @p_cm_customer_no)
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

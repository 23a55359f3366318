-- Stand-in for the database procedure: saves a matter workbench entry made on a mobile device, as srvcm_cmlwbu saves
-- one from the desktop, on open matter w_mct_matter (error 50000 for an unknown or closed matter): the file note
-- w_mfo_text_word7_h, when given, as a notes register ('X') folio numbered from sequence 'FO' (or as the new text of
-- folio w_folio_no when one is given); a time line (type T) of w_mct_exp_type1 whose amount, cost, work value and
-- scale amount are charged at the matter's scale rate (ChargeRates, as srvcm_cmrate charges: the lawyer's resource
-- type first, the rate in force on w_mct_date; 0 without a rate), and a disbursement line (type D) of
-- w_mct_exp_type2, w_mct_units2 and w_mct_amount2, each only when its expense type is given, naming the folio.
-- @w_login_user varchar
-- @w_mct_matter int
-- @w_mct_ppl varchar
-- @w_mct_date datetime
-- @w_mct_time_from int
-- @w_mct_time_to int
-- @w_mfo_text_word7_h varchar
-- @w_mfo_sec_level varchar
-- @w_mfo_discoverable varchar
-- @w_mfo_importance varchar
-- @w_mfo_print varchar
-- @w_mct_jrnl_no varchar
-- @w_folio_no int OUTPUT
-- @w_mfo_time int
-- @w_mfo_act_date datetime
-- @w_mct_exp_type1 varchar
-- @w_mct_nar1 varchar
-- @w_mct_units1 decimal
-- @w_mct_scale_units1 decimal
-- @w_mct_exp_type2 varchar
-- @w_mct_nar2 varchar
-- @w_mct_units2 decimal
-- @w_mct_amount2 decimal
SELECT 'Matter ' || @w_mct_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_mct_matter);
SELECT 'Matter ' || cma_matter || ' is closed.' AS "@error" FROM Matter WHERE cma_matter = @w_mct_matter AND cma_date_cl IS NOT NULL;
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", trim(ifnull(@w_mfo_text_word7_h, '')) <> '' AS "@note",
  0 AS "@rate", 0 AS "@scale_rate";
SELECT CASE WHEN r.mrc_date IS NULL OR @w_mct_date >= r.mrc_date THEN r.mrc_rate ELSE r.mrc_old_rate END AS "@rate",
  CASE WHEN r.mrc_date IS NULL OR @w_mct_date >= r.mrc_date THEN r.mrc_scale_rate ELSE r.mrc_old_scale_rate END AS "@scale_rate"
FROM Matter m JOIN ChargeRates r ON r.mrc_scale = m.cma_scale AND r.mrc_act_code = @w_mct_exp_type1
LEFT JOIN Resources e ON e.re_res_no = @w_mct_ppl
WHERE m.cma_matter = @w_mct_matter AND (r.mrc_res_type = e.re_type OR ifnull(r.mrc_res_type, '') = '')
ORDER BY ifnull(r.mrc_res_type, '') = '' LIMIT 1;
SELECT round(ifnull(@w_mct_units1, 0) * ifnull(@rate, 0) + ifnull(@w_mct_scale_units1, 0) * ifnull(@scale_rate, 0), 2) AS "@amount1",
  round(ifnull(@w_mct_scale_units1, 0) * ifnull(@scale_rate, 0), 2) AS "@scale_amount";
UPDATE Matter_Folios SET mfo_text_word7 = @w_mfo_text_word7_h, mfo_act_date = @now, mfo_act_user = @w_login_user
WHERE Folio_No = @w_folio_no AND ifnull(@w_folio_no, 0) > 0 AND @note;
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('FO', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'FO' AND ifnull(@w_folio_no, 0) <= 0 AND @note;
SELECT nn_last AS "@w_folio_no" FROM sys_NextNumbers WHERE nn_application = 'FO' AND ifnull(@w_folio_no, 0) <= 0 AND @note;
INSERT INTO Matter_Folios (Folio_No, mfo_act_date, mfo_act_user, mfo_author, mfo_client_web_access, mfo_date_crt, mfo_date_sr,
  mfo_discoverable, mfo_file_ind, mfo_importance, mfo_matter, mfo_orig_fol, mfo_orig_fol_no, mfo_print, mfo_privileged,
  mfo_reg_type, mfo_sec_level, mfo_time, mfo_ver_no, mfo_text_word7, mfo_to_from, mfo_type)
SELECT @w_folio_no, @now, @w_login_user, @w_mct_ppl, 'N', @w_mfo_act_date, @w_mfo_act_date, @w_mfo_discoverable, 'M', @w_mfo_importance,
  @w_mct_matter, 'Y', 0, @w_mfo_print, 'N', 'X', ifnull(@w_mfo_sec_level, ''), @w_mfo_time, 1, @w_mfo_text_word7_h, '', ''
WHERE @note AND NOT EXISTS (SELECT 1 FROM Matter_Folios WHERE Folio_No = @w_folio_no);
INSERT INTO Cost_History (mc_matter, mc_tr_type, mc_exp_type, mc_nar, mc_units, mc_scale_units, mc_amount, mc_act_cost, mc_work_value,
  mc_scale_amount, mc_date, mc_time_from, mc_time_to, mc_jrnl_no, mc_ppl, mc_ref_no, mc_sys, mc_act_date, mc_act_user, mc_binv, mc_bill_flag)
SELECT @w_mct_matter, 'T', @w_mct_exp_type1, @w_mct_nar1, @w_mct_units1, @w_mct_scale_units1, @amount1, @amount1, @amount1,
  @scale_amount, @w_mct_date, @w_mct_time_from, @w_mct_time_to, @w_mct_jrnl_no, @w_mct_ppl,
  CASE WHEN @note THEN CAST(@w_folio_no AS text) ELSE '' END, 'CM', @now, @w_login_user, '', ''
WHERE ifnull(@w_mct_exp_type1, '') <> ''
UNION ALL
SELECT @w_mct_matter, 'D', @w_mct_exp_type2, @w_mct_nar2, @w_mct_units2, 0, @w_mct_amount2, @w_mct_amount2, @w_mct_amount2, 0,
  @w_mct_date, @w_mct_time_from, @w_mct_time_to, @w_mct_jrnl_no, @w_mct_ppl,
  CASE WHEN @note THEN CAST(@w_folio_no AS text) ELSE '' END, 'CM', @now, @w_login_user, '', ''
WHERE ifnull(@w_mct_exp_type2, '') <> '';

-- Stand-in for the database procedure: saves one employee master record. p_action 'Add' inserts it (its employee
-- number must be given and new), 'Modify' updates employee p_em_id if its action date is still the one read (error
-- 50000 if not); both stamp a new action date and p_em_act_usr.
-- @p_action varchar
-- @p_em_act_date datetime
-- @p_em_act_usr varchar
-- @p_em_add1 varchar
-- @p_em_add2 varchar
-- @p_em_add3 varchar
-- @p_em_state varchar
-- @p_em_country_code varchar
-- @p_em_country varchar
-- @p_em_award varchar
-- @p_em_benefits varchar
-- @p_em_birth_da datetime
-- @p_em_br_dept varchar
-- @p_em_ch_name varchar
-- @p_em_cl varchar
-- @p_em_dep_all decimal
-- @p_em_ee_sup decimal
-- @p_em_email_address varchar
-- @p_em_emp_no varchar
-- @p_em_er_sup decimal
-- @p_em_file_no int
-- @p_em_fund_no varchar
-- @p_em_gc varchar
-- @p_em_gl_acct varchar
-- @p_em_gl_acct2 varchar
-- @p_em_gl_acct3 varchar
-- @p_em_gl_acct4 varchar
-- @p_em_gl_acct5 varchar
-- @p_em_gl_pc decimal
-- @p_em_gl_pc2 decimal
-- @p_em_gl_pc3 decimal
-- @p_em_gl_pc4 decimal
-- @p_em_gl_pc5 decimal
-- @p_em_hire_da datetime
-- @p_em_id int
-- @p_em_image_folio varchar
-- @p_em_job_class varchar
-- @p_em_kin_add1 varchar
-- @p_em_kin_add2 varchar
-- @p_em_kin_bus varchar
-- @p_em_kin_mobile varchar
-- @p_em_kin_postcode varchar
-- @p_em_kin_prv varchar
-- @p_em_med_cd varchar
-- @p_em_method varchar
-- @p_em_mobile_no varchar
-- @p_em_ms varchar
-- @p_em_next_kin varchar
-- @p_em_period varchar
-- @p_em_phone varchar
-- @p_em_position varchar
-- @p_em_post_code varchar
-- @p_em_rate decimal
-- @p_em_rdo_amt decimal
-- @p_em_rdo_hrs decimal
-- @p_em_re_employ varchar
-- @p_em_sal_eff_date datetime
-- @p_em_salary decimal
-- @p_em_sex varchar
-- @p_em_super_agree varchar
-- @p_em_super_no varchar
-- @p_em_surname varchar
-- @p_em_tax_no varchar
-- @p_em_tax_scale varchar
-- @p_em_term_da datetime
-- @p_em_term_reas varchar
-- @p_em_units decimal
-- @p_em_user_id varchar
-- @p_em_zone_all decimal
-- @p_em_sacrifice decimal
-- @p_em_super_gl_acct varchar
-- @p_em_sec_level varchar
-- @p_em_cessation_type varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', em_act_date,
  '+1 second') FROM Employee WHERE em_id = @p_em_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'The employee number is required.' AS "@error" WHERE trim(ifnull(@p_em_emp_no, '')) = '';
SELECT 'Employee ' || @p_em_emp_no || ' already exists.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @p_em_emp_no AND (@p_action = 'Add' OR em_id <> @p_em_id));
SELECT 'The employee was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Employee WHERE em_id = @p_em_id AND em_act_date = @p_em_act_date);
INSERT INTO Employee (em_act_date, em_act_usr, em_add1, em_add2, em_add3, em_award, em_benefits, em_birth_da, em_br_dept,
  em_cessation_type, em_ch_name, em_cl, em_country, em_country_code, em_dep_all, em_ee_sup, em_email_address,
  em_emp_no, em_er_sup, em_file_no, em_fund_no, em_gc, em_gl_acct, em_gl_acct2, em_gl_acct3, em_gl_acct4,
  em_gl_acct5, em_gl_pc, em_gl_pc2, em_gl_pc3, em_gl_pc4, em_gl_pc5, em_hire_da, em_image_folio, em_job_class,
  em_kin_add1, em_kin_add2, em_kin_bus, em_kin_mobile, em_kin_postcode, em_kin_prv, em_med_cd, em_method,
  em_mobile_no, em_ms, em_next_kin, em_period, em_phone, em_position, em_post_code, em_rate, em_rdo_amt, em_rdo_hrs,
  em_re_employ, em_sacrifice, em_sal_eff_date, em_salary, em_sec_level, em_sex, em_state, em_super_agree,
  em_super_gl_acct, em_super_no, em_surname, em_tax_no, em_tax_scale, em_term_da, em_term_reas, em_units,
  em_user_id, em_zone_all)
SELECT @now, @p_em_act_usr, @p_em_add1, @p_em_add2, @p_em_add3, @p_em_award, @p_em_benefits, @p_em_birth_da,
  @p_em_br_dept, @p_em_cessation_type, @p_em_ch_name, @p_em_cl, @p_em_country, @p_em_country_code, @p_em_dep_all,
  @p_em_ee_sup, @p_em_email_address, @p_em_emp_no, @p_em_er_sup, @p_em_file_no, @p_em_fund_no, @p_em_gc,
  @p_em_gl_acct, @p_em_gl_acct2, @p_em_gl_acct3, @p_em_gl_acct4, @p_em_gl_acct5, @p_em_gl_pc, @p_em_gl_pc2,
  @p_em_gl_pc3, @p_em_gl_pc4, @p_em_gl_pc5, @p_em_hire_da, @p_em_image_folio, @p_em_job_class, @p_em_kin_add1,
  @p_em_kin_add2, @p_em_kin_bus, @p_em_kin_mobile, @p_em_kin_postcode, @p_em_kin_prv, @p_em_med_cd, @p_em_method,
  @p_em_mobile_no, @p_em_ms, @p_em_next_kin, @p_em_period, @p_em_phone, @p_em_position, @p_em_post_code, @p_em_rate,
  @p_em_rdo_amt, @p_em_rdo_hrs, @p_em_re_employ, @p_em_sacrifice, @p_em_sal_eff_date, @p_em_salary, @p_em_sec_level,
  @p_em_sex, @p_em_state, @p_em_super_agree, @p_em_super_gl_acct, @p_em_super_no, @p_em_surname, @p_em_tax_no,
  @p_em_tax_scale, @p_em_term_da, @p_em_term_reas, @p_em_units, @p_em_user_id, @p_em_zone_all
WHERE @p_action = 'Add';
UPDATE Employee SET em_act_date = @now, em_act_usr = @p_em_act_usr, em_add1 = @p_em_add1, em_add2 = @p_em_add2, em_add3 = @p_em_add3,
  em_award = @p_em_award, em_benefits = @p_em_benefits, em_birth_da = @p_em_birth_da, em_br_dept = @p_em_br_dept,
  em_cessation_type = @p_em_cessation_type, em_ch_name = @p_em_ch_name, em_cl = @p_em_cl,
  em_country = @p_em_country, em_country_code = @p_em_country_code, em_dep_all = @p_em_dep_all,
  em_ee_sup = @p_em_ee_sup, em_email_address = @p_em_email_address, em_emp_no = @p_em_emp_no,
  em_er_sup = @p_em_er_sup, em_file_no = @p_em_file_no, em_fund_no = @p_em_fund_no, em_gc = @p_em_gc,
  em_gl_acct = @p_em_gl_acct, em_gl_acct2 = @p_em_gl_acct2, em_gl_acct3 = @p_em_gl_acct3,
  em_gl_acct4 = @p_em_gl_acct4, em_gl_acct5 = @p_em_gl_acct5, em_gl_pc = @p_em_gl_pc, em_gl_pc2 = @p_em_gl_pc2,
  em_gl_pc3 = @p_em_gl_pc3, em_gl_pc4 = @p_em_gl_pc4, em_gl_pc5 = @p_em_gl_pc5, em_hire_da = @p_em_hire_da,
  em_image_folio = @p_em_image_folio, em_job_class = @p_em_job_class, em_kin_add1 = @p_em_kin_add1,
  em_kin_add2 = @p_em_kin_add2, em_kin_bus = @p_em_kin_bus, em_kin_mobile = @p_em_kin_mobile,
  em_kin_postcode = @p_em_kin_postcode, em_kin_prv = @p_em_kin_prv, em_med_cd = @p_em_med_cd,
  em_method = @p_em_method, em_mobile_no = @p_em_mobile_no, em_ms = @p_em_ms, em_next_kin = @p_em_next_kin,
  em_period = @p_em_period, em_phone = @p_em_phone, em_position = @p_em_position, em_post_code = @p_em_post_code,
  em_rate = @p_em_rate, em_rdo_amt = @p_em_rdo_amt, em_rdo_hrs = @p_em_rdo_hrs, em_re_employ = @p_em_re_employ,
  em_sacrifice = @p_em_sacrifice, em_sal_eff_date = @p_em_sal_eff_date, em_salary = @p_em_salary,
  em_sec_level = @p_em_sec_level, em_sex = @p_em_sex, em_state = @p_em_state, em_super_agree = @p_em_super_agree,
  em_super_gl_acct = @p_em_super_gl_acct, em_super_no = @p_em_super_no, em_surname = @p_em_surname,
  em_tax_no = @p_em_tax_no, em_tax_scale = @p_em_tax_scale, em_term_da = @p_em_term_da,
  em_term_reas = @p_em_term_reas, em_units = @p_em_units, em_user_id = @p_em_user_id, em_zone_all = @p_em_zone_all
WHERE @p_action = 'Modify' AND em_id = @p_em_id;

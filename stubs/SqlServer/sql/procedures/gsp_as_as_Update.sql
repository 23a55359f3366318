-- Stand-in for the database procedure: saves one asset. p_action 'Add' inserts it and returns its new id in p_as_id;
-- 'Modify' updates the asset of p_as_id if its action date is still the one read (error 50000 if not). Both stamp
-- a new action date.
-- @p_action varchar
-- @p_as_act_date datetime
-- @p_as_act_usr varchar
-- @p_as_asset_no varchar
-- @p_as_bc_no varchar
-- @p_as_co varchar
-- @p_as_date_warranty datetime
-- @p_as_dep_meth varchar
-- @p_as_dep_rate decimal
-- @p_as_desc varchar
-- @p_as_dlv varchar
-- @p_as_fault_contact varchar
-- @p_as_id int OUTPUT
-- @p_as_ins_policy varchar
-- @p_as_insure_date datetime
-- @p_as_insurer varchar
-- @p_as_location varchar
-- @p_as_min_dep_v decimal
-- @p_as_model_no varchar
-- @p_as_parent varchar
-- @p_as_part_no varchar
-- @p_as_policy_details varchar
-- @p_as_reg_no varchar
-- @p_as_replacement_date datetime
-- @p_as_sdesc varchar
-- @p_as_serial_no varchar
-- @p_as_type varchar
-- @p_as_warranty varchar
-- @p_as_as_gl_acct varchar
-- @p_as_dep_gl_acct varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The asset was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Assets WHERE as_ID = @p_as_id AND as_act_date = @p_as_act_date);
INSERT INTO Assets (as_act_date, as_act_usr, as_as_gl_acct, as_asset_no, as_bc_no, as_co, as_date_warranty, as_dep_gl_acct,
  as_dep_meth, as_dep_rate, as_desc, as_dlv, as_fault_contact, as_ins_policy, as_insure_date, as_insurer, as_location,
  as_min_dep_v, as_model_no, as_parent, as_part_no, as_policy_details, as_reg_no, as_replacement_date, as_sdesc,
  as_serial_no, as_type, as_warranty)
SELECT @now, @p_as_act_usr, @p_as_as_gl_acct, @p_as_asset_no, @p_as_bc_no, @p_as_co, @p_as_date_warranty, @p_as_dep_gl_acct,
  @p_as_dep_meth, @p_as_dep_rate, @p_as_desc, @p_as_dlv, @p_as_fault_contact, @p_as_ins_policy, @p_as_insure_date,
  @p_as_insurer, @p_as_location, @p_as_min_dep_v, @p_as_model_no, @p_as_parent, @p_as_part_no, @p_as_policy_details,
  @p_as_reg_no, @p_as_replacement_date, @p_as_sdesc, @p_as_serial_no, @p_as_type, @p_as_warranty
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_as_id" WHERE @p_action = 'Add';
UPDATE Assets SET as_act_date = @now, as_act_usr = @p_as_act_usr, as_as_gl_acct = @p_as_as_gl_acct, as_asset_no = @p_as_asset_no,
  as_bc_no = @p_as_bc_no, as_co = @p_as_co, as_date_warranty = @p_as_date_warranty, as_dep_gl_acct = @p_as_dep_gl_acct,
  as_dep_meth = @p_as_dep_meth, as_dep_rate = @p_as_dep_rate, as_desc = @p_as_desc, as_dlv = @p_as_dlv,
  as_fault_contact = @p_as_fault_contact, as_ins_policy = @p_as_ins_policy, as_insure_date = @p_as_insure_date,
  as_insurer = @p_as_insurer, as_location = @p_as_location, as_min_dep_v = @p_as_min_dep_v, as_model_no = @p_as_model_no,
  as_parent = @p_as_parent, as_part_no = @p_as_part_no, as_policy_details = @p_as_policy_details, as_reg_no = @p_as_reg_no,
  as_replacement_date = @p_as_replacement_date, as_sdesc = @p_as_sdesc, as_serial_no = @p_as_serial_no, as_type = @p_as_type,
  as_warranty = @p_as_warranty
WHERE @p_action <> 'Add' AND as_ID = @p_as_id;

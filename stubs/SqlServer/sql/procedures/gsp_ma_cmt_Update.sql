-- Stand-in for the database procedure: saves one transit register entry. p_action 'Add' inserts it; 'Modify'
-- updates it if its action date is still the one read (error 50000 if not, or if it no longer exists). Both
-- stamp a new action date. A new entry's register number (p_cmt_mrn) becomes its matter's last index number
-- (MatterControl.cmac_no_inx); a matter number other than 0 must exist (error 50000).
-- @p_action varchar
-- @p_cmt_act_date datetime
-- @p_cmt_act_usr varchar
-- @p_cmt_action varchar
-- @p_cmt_amount decimal(15,2)
-- @p_cmt_audit_no int
-- @p_cmt_date_pd datetime
-- @p_cmt_date_rec datetime
-- @p_cmt_details varchar
-- @p_cmt_drawer varchar
-- @p_cmt_from varchar
-- @p_cmt_id int
-- @p_cmt_matter int
-- @p_cmt_media varchar
-- @p_cmt_min_f int
-- @p_cmt_min_r int
-- @p_cmt_mrn int
-- @p_cmt_paid_to varchar
-- @p_cmt_reference varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The transit register entry was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Transit_Reg WHERE cmt_id = @p_cmt_id AND (@p_cmt_act_date IS NULL OR cmt_act_date = @p_cmt_act_date));
SELECT 'Matter ' || @p_cmt_matter || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND ifnull(@p_cmt_matter,
  0) <> 0 AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cmt_matter);
UPDATE MatterControl SET cmac_no_inx = @p_cmt_mrn WHERE @p_action = 'Add' AND cmac_matter = @p_cmt_matter AND cmac_no_inx < @p_cmt_mrn;
INSERT INTO Transit_Reg (cmt_act_date, cmt_act_usr, cmt_action, cmt_amount, cmt_audit_no, cmt_date_pd,
  cmt_date_rec, cmt_details, cmt_drawer, cmt_from, cmt_matter, cmt_media, cmt_min_f, cmt_min_r, cmt_mrn,
  cmt_paid_to, cmt_reference)
SELECT @now, @p_cmt_act_usr, @p_cmt_action, @p_cmt_amount, @p_cmt_audit_no, @p_cmt_date_pd, @p_cmt_date_rec,
  @p_cmt_details, @p_cmt_drawer, @p_cmt_from, @p_cmt_matter, @p_cmt_media, @p_cmt_min_f, @p_cmt_min_r,
  @p_cmt_mrn, @p_cmt_paid_to, @p_cmt_reference WHERE @p_action = 'Add';
UPDATE Transit_Reg SET cmt_act_date = @now, cmt_act_usr = @p_cmt_act_usr, cmt_action = @p_cmt_action,
  cmt_amount = @p_cmt_amount, cmt_audit_no = @p_cmt_audit_no, cmt_date_pd = @p_cmt_date_pd,
  cmt_date_rec = @p_cmt_date_rec, cmt_details = @p_cmt_details, cmt_drawer = @p_cmt_drawer,
  cmt_from = @p_cmt_from, cmt_matter = @p_cmt_matter, cmt_media = @p_cmt_media, cmt_min_f = @p_cmt_min_f,
  cmt_min_r = @p_cmt_min_r, cmt_mrn = @p_cmt_mrn, cmt_paid_to = @p_cmt_paid_to, cmt_reference = @p_cmt_reference
WHERE @p_action = 'Modify' AND cmt_id = @p_cmt_id;

-- Stand-in for the database procedure: saves an asset depreciation journal entry: 'Add' inserts it (a reversal, with
-- asd_reversal_asd_id, only of an entry not yet reversed: error 50000), 'Modify' updates it if its action date is still
-- the one read; any other action changes nothing.
-- @p_action varchar
-- @p_asd_act_date datetime
-- @p_asd_act_usr varchar
-- @p_asd_asset_no varchar
-- @p_asd_audit_no int
-- @p_asd_date datetime
-- @p_asd_date_fr datetime
-- @p_asd_dep decimal
-- @p_asd_id int
-- @p_asd_jrnl_no varchar
-- @p_asd_nar varchar
-- @p_asd_ybd datetime
-- @p_asd_pno int
-- @p_asd_reversal_asd_id int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Depreciation entry ' || @p_asd_reversal_asd_id || ' has already been reversed.' AS "@error"
WHERE @p_action = 'Add' AND ifnull(@p_asd_reversal_asd_id, 0) <> 0
  AND EXISTS (SELECT 1 FROM Asset_dep WHERE asd_reversal_asd_id = @p_asd_reversal_asd_id);
SELECT 'The depreciation entry was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Asset_dep WHERE asd_ID = @p_asd_id AND asd_act_date = @p_asd_act_date);
INSERT INTO Asset_dep (asd_act_date, asd_act_usr, asd_asset_no, asd_audit_no, asd_date, asd_date_fr, asd_dep, asd_jrnl_no, asd_nar, asd_pno,
  asd_reversal_asd_id, asd_ybd)
SELECT @now, @p_asd_act_usr, @p_asd_asset_no, ifnull(@p_asd_audit_no, 0), @p_asd_date, @p_asd_date_fr, @p_asd_dep, @p_asd_jrnl_no, @p_asd_nar,
  @p_asd_pno, @p_asd_reversal_asd_id, @p_asd_ybd
WHERE @p_action = 'Add';
UPDATE Asset_dep SET asd_asset_no = @p_asd_asset_no, asd_audit_no = ifnull(@p_asd_audit_no, 0), asd_date = @p_asd_date,
  asd_date_fr = @p_asd_date_fr, asd_dep = @p_asd_dep, asd_jrnl_no = @p_asd_jrnl_no, asd_nar = @p_asd_nar, asd_pno = @p_asd_pno,
  asd_reversal_asd_id = @p_asd_reversal_asd_id, asd_ybd = @p_asd_ybd, asd_act_date = @now, asd_act_usr = @p_asd_act_usr
WHERE @p_action = 'Modify' AND asd_ID = @p_asd_id;

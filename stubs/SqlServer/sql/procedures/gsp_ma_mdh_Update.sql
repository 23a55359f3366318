-- Stand-in for the database procedure: adds a transaction to a debt collection matter (which must exist);
-- returns its id and action date.
-- @p_action varchar
-- @p_mdh_act_date datetime OUTPUT
-- @p_mdh_act_user varchar
-- @p_mdh_amount decimal
-- @p_mdh_audit_no int
-- @p_mdh_collection_fees decimal
-- @p_mdh_date datetime
-- @p_mdh_details varchar
-- @p_mdh_id int OUTPUT
-- @p_mdh_matter int
-- @p_mdh_pno int
-- @p_mdh_ref_no varchar
-- @p_mdh_type varchar
-- @p_mdh_ybd datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@p_mdh_act_date";
SELECT 'Matter ' || @p_mdh_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_mdh_matter);
INSERT INTO DebtHistory (mdh_act_date, mdh_act_user, mdh_amount, mdh_audit_no, mdh_collection_fees, mdh_date, mdh_details, mdh_matter, mdh_pno,
  mdh_ref_no, mdh_type, mdh_ybd)
SELECT @p_mdh_act_date, @p_mdh_act_user, @p_mdh_amount, @p_mdh_audit_no, @p_mdh_collection_fees, @p_mdh_date, @p_mdh_details, @p_mdh_matter,
  @p_mdh_pno, @p_mdh_ref_no, @p_mdh_type, @p_mdh_ybd;
SELECT last_insert_rowid() AS "@p_mdh_id";

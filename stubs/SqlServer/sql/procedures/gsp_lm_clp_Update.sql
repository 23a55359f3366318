-- Stand-in for the database procedure: saves a client's percentage matter. 'Add' inserts it (error 50000 for a matter that
-- does not exist), 'Modify' updates it if its action date is still the one read.
-- @p_action varchar
-- @p_clp_act_date varchar
-- @p_clp_act_user varchar
-- @p_clp_client_no varchar
-- @p_clp_comments varchar
-- @p_clp_default_revenue decimal
-- @p_clp_end_date varchar
-- @p_clp_flat_fee decimal
-- @p_clp_id int
-- @p_clp_matter_no int
-- @p_clp_pc decimal
-- @p_clp_start_date varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || ifnull(@p_clp_matter_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_clp_matter_no);
SELECT 'The percentage matter was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Client_Matters_PC WHERE clp_id = @p_clp_id AND clp_act_date = @p_clp_act_date);
INSERT INTO Client_Matters_PC (clp_client_no, clp_comments, clp_default_revenue, clp_end_date, clp_flat_fee, clp_matter_no, clp_pc,
  clp_start_date, clp_act_date, clp_act_user)
SELECT @p_clp_client_no, @p_clp_comments, @p_clp_default_revenue, @p_clp_end_date, @p_clp_flat_fee, @p_clp_matter_no, @p_clp_pc,
  @p_clp_start_date, @now, @p_clp_act_user
WHERE @p_action = 'Add';
UPDATE Client_Matters_PC SET clp_client_no = @p_clp_client_no, clp_comments = @p_clp_comments, clp_default_revenue = @p_clp_default_revenue,
  clp_end_date = @p_clp_end_date, clp_flat_fee = @p_clp_flat_fee, clp_matter_no = @p_clp_matter_no, clp_pc = @p_clp_pc,
  clp_start_date = @p_clp_start_date, clp_act_date = @now, clp_act_user = @p_clp_act_user
WHERE @p_action = 'Modify' AND clp_id = @p_clp_id;

-- Stand-in for the database procedure: suspends (p_action starting with 'S') or resumes (any other) the
-- collection of a debt matter (cma_status 'S' or 'O'), noting it in the debt's history. The matter must
-- exist.
-- @p_action varchar
-- @p_matter int
-- @p_login_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || @p_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_matter);
UPDATE Matter SET cma_status = CASE WHEN upper(substr(@p_action, 1, 1)) = 'S' THEN 'S' ELSE 'O' END, cma_act_date = @now,
  cma_act_user = @p_login_user
WHERE cma_matter = @p_matter;
INSERT INTO DebtHistory (mdh_act_date, mdh_act_user, mdh_amount, mdh_collection_fees, mdh_date, mdh_details, mdh_matter, mdh_type)
SELECT @now, @p_login_user, 0, 0, @now, CASE WHEN upper(substr(@p_action, 1, 1)) = 'S' THEN 'Collection suspended' ELSE 'Collection resumed' END,
  @p_matter, 'N';

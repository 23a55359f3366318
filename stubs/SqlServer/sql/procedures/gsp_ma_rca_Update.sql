-- Stand-in for the database procedure: saves one recurring charge allocation. p_action 'Add' inserts it and
-- returns its new id; 'Modify' updates it if its action date is still the one read (error 50000 if not, or if it
-- no longer exists). Both stamp a new action date (returned). Error 50000 too when its recurring charge does not
-- exist.
-- @p_action varchar
-- @p_rca_act_date datetime OUTPUT
-- @p_rca_act_user varchar
-- @p_rca_final_amount decimal(15,2)
-- @p_rca_id int OUTPUT
-- @p_rca_initial_amount decimal(15,2)
-- @p_rca_rc_id int
-- @p_rca_recurring_amount decimal(15,2)
-- @p_rca_resource varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The recurring charge allocation was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Recurring_Ch_Allocations WHERE rca_id = @p_rca_id AND (@p_rca_act_date IS NULL OR rca_act_date = @p_rca_act_date));
SELECT 'Recurring charge ' || ifnull(@p_rca_rc_id, '') || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND NOT EXISTS (SELECT 1 FROM Recurring_Ch WHERE rc_ID = @p_rca_rc_id);
INSERT INTO Recurring_Ch_Allocations (rca_act_date, rca_act_user, rca_final_amount, rca_initial_amount,
  rca_rc_id, rca_recurring_amount, rca_resource)
SELECT @now, @p_rca_act_user, @p_rca_final_amount, @p_rca_initial_amount, @p_rca_rc_id, @p_rca_recurring_amount,
  @p_rca_resource WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_rca_id" WHERE @p_action = 'Add';
UPDATE Recurring_Ch_Allocations SET rca_act_date = @now, rca_act_user = @p_rca_act_user,
  rca_final_amount = @p_rca_final_amount, rca_initial_amount = @p_rca_initial_amount, rca_rc_id = @p_rca_rc_id,
  rca_recurring_amount = @p_rca_recurring_amount, rca_resource = @p_rca_resource
WHERE @p_action = 'Modify' AND rca_id = @p_rca_id;
SELECT @now AS "@p_rca_act_date";

-- Stand-in for the database procedure: saves one resource contact (ResList). p_action 'Add' inserts it, any other
-- action updates row p_rel_id if its action date is still p_rel_act_date (error 50000 if not); both stamp the
-- action date.
-- @p_action varchar
-- @p_rel_act_date datetime
-- @p_rel_act_user varchar
-- @p_rel_client_no varchar
-- @p_rel_contact_type varchar
-- @p_rel_id int
-- @p_rel_res_no varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The resource contact was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM ResList WHERE rel_id = @p_rel_id AND rel_act_date IS @p_rel_act_date);
INSERT INTO ResList (rel_act_user, rel_client_no, rel_contact_type, rel_res_no, rel_act_date)
SELECT @p_rel_act_user, @p_rel_client_no, @p_rel_contact_type, @p_rel_res_no, @now WHERE @p_action = 'Add';
UPDATE ResList SET rel_act_user = @p_rel_act_user, rel_client_no = @p_rel_client_no, rel_contact_type =
  @p_rel_contact_type, rel_res_no = @p_rel_res_no, rel_act_date = @now
WHERE @p_action <> 'Add' AND rel_id = @p_rel_id;

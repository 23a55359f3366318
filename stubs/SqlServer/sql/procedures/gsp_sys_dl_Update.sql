-- Stand-in for the database procedure: saves one distribution list entry (Distribution_List). p_action 'Add'
-- inserts it, any other action updates row p_dl_id if its action date is still p_dl_act_date (error 50000 if not);
-- both stamp the action date.
-- @p_action varchar
-- @p_dl_act_date datetime
-- @p_dl_act_user varchar
-- @p_dl_id int
-- @p_dl_to_ind varchar
-- @p_dl_type varchar
-- @p_dl_userid varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The distribution list entry was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Distribution_List WHERE dl_ID = @p_dl_id AND dl_act_date IS @p_dl_act_date);
INSERT INTO Distribution_List (dl_to_ind, dl_type, dl_userid, dl_act_date)
SELECT @p_dl_to_ind, @p_dl_type, @p_dl_userid, @now WHERE @p_action = 'Add';
UPDATE Distribution_List SET dl_to_ind = @p_dl_to_ind, dl_type = @p_dl_type, dl_userid = @p_dl_userid, dl_act_date =
  @now
WHERE @p_action <> 'Add' AND dl_ID = @p_dl_id;

-- Stand-in for the database procedure: saves one relationship between two entities (parent, child, reason).
-- p_action 'Add' inserts it and returns its new id in p_cmre_id; 'Modify' updates it if its action date is
-- still the one read (error 50000 if not). Both entities must exist; both stamp a new action date.
-- @p_action varchar
-- @p_cmre_act_date datetime
-- @p_cmre_act_user varchar
-- @p_cmre_child varchar
-- @p_cmre_id int OUTPUT
-- @p_cmre_parent varchar
-- @p_cmre_reason varchar
-- @p_cmre_remarks varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The entity ' || ifnull(@p_cmre_parent, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_cmre_parent);
SELECT 'The entity ' || ifnull(@p_cmre_child, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_cmre_child);
SELECT 'The relationship was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM RelatedEntities WHERE cmre_id = @p_cmre_id AND cmre_act_date = @p_cmre_act_date);
INSERT INTO RelatedEntities (cmre_act_date, cmre_act_user, cmre_child, cmre_parent, cmre_reason, cmre_remarks)
SELECT @now, @p_cmre_act_user, @p_cmre_child, @p_cmre_parent, @p_cmre_reason, @p_cmre_remarks WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_cmre_id" WHERE @p_action = 'Add';
UPDATE RelatedEntities SET cmre_act_date = @now, cmre_act_user = @p_cmre_act_user, cmre_child = @p_cmre_child,
  cmre_parent = @p_cmre_parent, cmre_reason = @p_cmre_reason, cmre_remarks = @p_cmre_remarks
WHERE @p_action = 'Modify' AND cmre_id = @p_cmre_id;

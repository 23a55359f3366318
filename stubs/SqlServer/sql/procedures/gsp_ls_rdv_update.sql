-- Stand-in for the database procedure: saves one related data. p_action 'Add' inserts it (returning the new rdv_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_rdv_act_user varchar
-- @p_rdv_act_date datetime OUTPUT
-- @p_rdv_id int OUTPUT
-- @p_rdv_child int
-- @p_rdv_data_type varchar(2)
-- @p_rdv_matter int
-- @p_rdv_parent int
-- @p_rdv_reason varchar(40)
-- @p_rdv_reason_oth varchar(40)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The related data was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_RelatedData WHERE rdv_id = @p_rdv_id AND rdv_act_date = @p_rdv_act_date) AND @p_action = 'Modify';
INSERT INTO ls_RelatedData (rdv_child, rdv_data_type, rdv_matter, rdv_parent, rdv_reason, rdv_reason_oth, rdv_act_date, rdv_act_user)
SELECT @p_rdv_child, @p_rdv_data_type, @p_rdv_matter, @p_rdv_parent, @p_rdv_reason, @p_rdv_reason_oth, @now, @p_rdv_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_rdv_id" WHERE @p_action = 'Add';
UPDATE ls_RelatedData SET rdv_child = @p_rdv_child, rdv_data_type = @p_rdv_data_type, rdv_matter = @p_rdv_matter, rdv_parent = @p_rdv_parent, rdv_reason = @p_rdv_reason, rdv_reason_oth = @p_rdv_reason_oth, rdv_act_date = @now, rdv_act_user = @p_rdv_act_user
WHERE @p_action = 'Modify' AND rdv_id = @p_rdv_id;
SELECT @now AS "@p_rdv_act_date";

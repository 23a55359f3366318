-- Stand-in for the database procedure: saves one party. p_action 'Add' inserts it (returning the new pa_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_pa_act_user varchar
-- @p_pa_act_date datetime OUTPUT
-- @p_pa_id int OUTPUT
-- @p_pa_matter_no int
-- @p_pa_party_name varchar(60)
-- @p_pa_party_type varchar(30)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The party was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_Parties WHERE pa_id = @p_pa_id AND pa_act_date = @p_pa_act_date) AND @p_action = 'Modify';
INSERT INTO ls_Parties (pa_matter_no, pa_party_name, pa_party_type, pa_act_date, pa_act_user)
SELECT @p_pa_matter_no, @p_pa_party_name, @p_pa_party_type, @now, @p_pa_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_pa_id" WHERE @p_action = 'Add';
UPDATE ls_Parties SET pa_matter_no = @p_pa_matter_no, pa_party_name = @p_pa_party_name, pa_party_type = @p_pa_party_type, pa_act_date = @now, pa_act_user = @p_pa_act_user
WHERE @p_action = 'Modify' AND pa_id = @p_pa_id;
SELECT @now AS "@p_pa_act_date";

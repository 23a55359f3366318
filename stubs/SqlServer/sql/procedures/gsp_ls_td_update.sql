-- Stand-in for the database procedure: saves one their discovery number. p_action 'Add' inserts it (returning the new td_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_td_act_user varchar
-- @p_td_act_date datetime OUTPUT
-- @p_td_id int OUTPUT
-- @p_td_discovery_no varchar(14)
-- @p_td_folio_no int
-- @p_td_matter_no int
-- @p_td_party_id int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The their discovery number was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_TheirDiscovery WHERE td_id = @p_td_id AND td_act_date = @p_td_act_date) AND @p_action = 'Modify';
INSERT INTO ls_TheirDiscovery (td_discovery_no, td_folio_no, td_matter_no, td_party_id, td_act_date, td_act_user)
SELECT @p_td_discovery_no, @p_td_folio_no, @p_td_matter_no, @p_td_party_id, @now, @p_td_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_td_id" WHERE @p_action = 'Add';
UPDATE ls_TheirDiscovery SET td_discovery_no = @p_td_discovery_no, td_folio_no = @p_td_folio_no, td_matter_no = @p_td_matter_no, td_party_id = @p_td_party_id, td_act_date = @now, td_act_user = @p_td_act_user
WHERE @p_action = 'Modify' AND td_id = @p_td_id;
SELECT @now AS "@p_td_act_date";

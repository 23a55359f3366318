-- Stand-in for the database procedure: saves one party of a matter or deed (PartyManager, RecordsManagement).
-- p_action 'Add' inserts it and returns the new cmp_id, 'Modify' updates p_cmp_id if its action date is still
-- the one read (error 50000 if not).
-- @p_action varchar
-- @p_cmp_act_date datetime
-- @p_cmp_act_usr varchar
-- @p_cmp_id int OUTPUT
-- @p_cmp_matter int
-- @p_cmp_person varchar
-- @p_cmp_remarks varchar
-- @p_cmp_type varchar
-- @p_cmp_party_ind varchar = 'M'
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The party was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM VMatterParty1 WHERE cmp_ID = @p_cmp_id AND cmp_act_date = @p_cmp_act_date);
INSERT INTO VMatterParty1 (cmp_act_date, cmp_act_usr, cmp_matter, cmp_party_ind, cmp_person, cmp_remarks, cmp_type)
SELECT @now, @p_cmp_act_usr, @p_cmp_matter, @p_cmp_party_ind, @p_cmp_person, @p_cmp_remarks, @p_cmp_type WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_cmp_id" WHERE @p_action = 'Add';
UPDATE VMatterParty1 SET cmp_act_date = @now, cmp_act_usr = @p_cmp_act_usr, cmp_matter = @p_cmp_matter, cmp_party_ind = @p_cmp_party_ind,
  cmp_person = @p_cmp_person, cmp_remarks = @p_cmp_remarks, cmp_type = @p_cmp_type
WHERE @p_action = 'Modify' AND cmp_ID = @p_cmp_id;

-- Stand-in for the database procedure: saves one deed of a client that exists. p_action 'Add' inserts it (a new
-- RSN when p_dr_rsn is 0), 'Modify' updates it if its action date is still the one read (error 50000 if not);
-- both stamp a new action date. dr_action names the event recorded (Release, Return).
-- @p_action varchar
-- @p_dr_act_date datetime
-- @p_dr_act_user varchar
-- @p_dr_action varchar
-- @p_dr_client varchar
-- @p_dr_date_rec datetime
-- @p_dr_date_rel datetime
-- @p_dr_date_ret datetime
-- @p_dr_details varchar
-- @p_dr_doc_date datetime
-- @p_dr_doc_type varchar
-- @p_dr_packet_no varchar
-- @p_dr_prev_rel varchar
-- @p_dr_reason varchar
-- @p_dr_rel_entity_id varchar
-- @p_dr_rel_rec_no int
-- @p_dr_rel_status varchar
-- @p_dr_rel_to varchar
-- @p_dr_rsn int
-- @p_dr_sname varchar
-- @p_dr_status varchar
-- @p_dr_storage varchar
-- @p_dr_matter int
-- @p_dr_reference varchar
-- @p_dr_exp_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The client ' || ifnull(@p_dr_client, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_dr_client);
SELECT 'The deed was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Deeds WHERE dr_RSN = @p_dr_rsn AND dr_act_date = @p_dr_act_date);
INSERT INTO Deeds (dr_RSN, dr_act_date, dr_act_user, dr_action, dr_client, dr_date_rec, dr_date_rel, dr_date_ret, dr_details, dr_doc_date,
  dr_doc_type, dr_exp_date, dr_matter, dr_packet_no, dr_prev_rel, dr_reason, dr_reference, dr_rel_entity_id, dr_rel_rec_no, dr_rel_status,
  dr_rel_to, dr_sname, dr_status, dr_storage)
SELECT nullif(@p_dr_rsn, 0), @now, @p_dr_act_user, @p_dr_action, @p_dr_client, @p_dr_date_rec, @p_dr_date_rel, @p_dr_date_ret, @p_dr_details,
  @p_dr_doc_date, @p_dr_doc_type, @p_dr_exp_date, @p_dr_matter, @p_dr_packet_no, @p_dr_prev_rel, @p_dr_reason, @p_dr_reference,
  @p_dr_rel_entity_id, @p_dr_rel_rec_no, @p_dr_rel_status, @p_dr_rel_to, @p_dr_sname, @p_dr_status, @p_dr_storage
WHERE @p_action = 'Add';
UPDATE Deeds SET dr_act_date = @now, dr_act_user = @p_dr_act_user, dr_action = @p_dr_action, dr_client = @p_dr_client,
  dr_date_rec = @p_dr_date_rec, dr_date_rel = @p_dr_date_rel, dr_date_ret = @p_dr_date_ret, dr_details = @p_dr_details,
  dr_doc_date = @p_dr_doc_date, dr_doc_type = @p_dr_doc_type, dr_exp_date = @p_dr_exp_date, dr_matter = @p_dr_matter,
  dr_packet_no = @p_dr_packet_no, dr_prev_rel = @p_dr_prev_rel, dr_reason = @p_dr_reason, dr_reference = @p_dr_reference,
  dr_rel_entity_id = @p_dr_rel_entity_id, dr_rel_rec_no = @p_dr_rel_rec_no, dr_rel_status = @p_dr_rel_status, dr_rel_to = @p_dr_rel_to,
  dr_sname = @p_dr_sname, dr_status = @p_dr_status, dr_storage = @p_dr_storage
WHERE @p_action = 'Modify' AND dr_RSN = @p_dr_rsn;

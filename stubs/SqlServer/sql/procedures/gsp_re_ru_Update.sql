-- Stand-in for the database procedure: saves one resource unavailability (Resource_Unavailability). p_action 'Add'
-- inserts it, any other action updates row p_ru_id if its action date is still p_ru_act_date (error 50000 if not);
-- both stamp the action date.
-- @p_action varchar
-- @p_ru_act_date datetime
-- @p_ru_act_usr varchar
-- @p_ru_date_from datetime
-- @p_ru_date_to datetime
-- @p_ru_days decimal
-- @p_ru_id int
-- @p_ru_pno int
-- @p_ru_remarks varchar
-- @p_ru_res_no varchar
-- @p_ru_type varchar
-- @p_ru_ybd datetime
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The resource unavailability was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Resource_Unavailability WHERE ru_ID = @p_ru_id AND ru_act_date IS @p_ru_act_date);
INSERT INTO Resource_Unavailability (ru_act_usr, ru_date_from, ru_date_to, ru_days, ru_pno, ru_remarks, ru_res_no,
  ru_type, ru_ybd, ru_act_date)
SELECT @p_ru_act_usr, @p_ru_date_from, @p_ru_date_to, @p_ru_days, @p_ru_pno, @p_ru_remarks, @p_ru_res_no, @p_ru_type,
  @p_ru_ybd, @now WHERE @p_action = 'Add';
UPDATE Resource_Unavailability SET ru_act_usr = @p_ru_act_usr, ru_date_from = @p_ru_date_from, ru_date_to =
  @p_ru_date_to, ru_days = @p_ru_days, ru_pno = @p_ru_pno, ru_remarks = @p_ru_remarks, ru_res_no = @p_ru_res_no,
  ru_type = @p_ru_type, ru_ybd = @p_ru_ybd, ru_act_date = @now
WHERE @p_action <> 'Add' AND ru_ID = @p_ru_id;

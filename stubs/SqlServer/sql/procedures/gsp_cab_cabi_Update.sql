-- Stand-in for the database procedure: saves one cabinet item (a file or folio, 'F', in a cabinet). p_action 'Add'
-- inserts it into cabinet p_cabi_cab_id (error 50000 for an unknown cabinet), 'Modify' updates it if its action
-- date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cabi_act_date datetime
-- @p_cabi_act_user varchar
-- @p_cabi_cab_id int
-- @p_cabi_file_ind varchar
-- @p_cabi_file_no varchar
-- @p_cabi_id int
-- @p_cabi_sort_order int
-- @p_cabi_section varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', cabi_act_date, '+1 second') FROM Cabinet_Items WHERE cabi_id = @p_cabi_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'Cabinet ' || @p_cabi_cab_id || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Cabinets WHERE cab_id = @p_cabi_cab_id);
SELECT 'The cabinet item was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Cabinet_Items WHERE cabi_id = @p_cabi_id AND cabi_act_date = @p_cabi_act_date);
INSERT INTO Cabinet_Items (cabi_act_date, cabi_act_user, cabi_cab_id, cabi_file_ind, cabi_file_no, cabi_section, cabi_sort_order)
SELECT @now, @p_cabi_act_user, @p_cabi_cab_id, @p_cabi_file_ind, @p_cabi_file_no, @p_cabi_section, @p_cabi_sort_order
WHERE @p_action = 'Add';
UPDATE Cabinet_Items SET cabi_act_date = @now, cabi_act_user = @p_cabi_act_user, cabi_cab_id = @p_cabi_cab_id,
  cabi_file_ind = @p_cabi_file_ind, cabi_file_no = @p_cabi_file_no, cabi_section = @p_cabi_section, cabi_sort_order = @p_cabi_sort_order
WHERE @p_action = 'Modify' AND cabi_id = @p_cabi_id;

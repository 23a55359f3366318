-- Stand-in for the database procedure: saves one scanned document of a folio. p_action 'Add' inserts it
-- (returning the new sc_id), 'Modify' updates it if its action date is still the one read (error 50000 if not);
-- both return the new action date.
-- @p_action varchar
-- @p_sc_act_date datetime OUTPUT
-- @p_sc_act_user varchar
-- @p_sc_author varchar
-- @p_sc_date_crt datetime
-- @p_sc_date_read datetime
-- @p_sc_date_sr datetime
-- @p_sc_file_action varchar
-- @p_sc_file_ind varchar
-- @p_sc_file_no int
-- @p_sc_folio_no int
-- @p_sc_from varchar
-- @p_sc_id int OUTPUT
-- @p_sc_named_url varchar
-- @p_sc_no_pages int
-- @p_sc_read_status varchar
-- @p_sc_scan_date datetime
-- @p_sc_scan_user varchar
-- @p_sc_text_word varchar
-- @p_sc_url varchar
-- @p_sc_work_unit varchar
-- @p_sc_type varchar
-- @p_sc_ref_no varchar
-- @p_sc_server varchar
-- @p_sc_info_type varchar
-- @p_sc_instructions varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', sc_act_date, '+1 second') FROM ScanDocs WHERE sc_id = @p_sc_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'The scanned document was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ScanDocs WHERE sc_id = @p_sc_id AND sc_act_date = @p_sc_act_date);
INSERT INTO ScanDocs (sc_act_date, sc_act_user, sc_author, sc_date_crt, sc_date_read, sc_date_sr, sc_file_action, sc_file_ind,
  sc_file_no, sc_folio_no, sc_from, sc_named_url, sc_no_pages, sc_read_status, sc_scan_date, sc_scan_user,
  sc_text_word, sc_url, sc_work_unit, sc_type, sc_ref_no, sc_server, sc_info_type, sc_instructions)
SELECT @now, @p_sc_act_user, @p_sc_author, @p_sc_date_crt, @p_sc_date_read, @p_sc_date_sr, @p_sc_file_action,
  @p_sc_file_ind, @p_sc_file_no, @p_sc_folio_no, @p_sc_from, @p_sc_named_url, @p_sc_no_pages, @p_sc_read_status,
  @p_sc_scan_date, @p_sc_scan_user, @p_sc_text_word, @p_sc_url, @p_sc_work_unit, @p_sc_type, @p_sc_ref_no,
  @p_sc_server, @p_sc_info_type, @p_sc_instructions
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_sc_id" WHERE @p_action = 'Add';
UPDATE ScanDocs SET sc_act_date = @now, sc_act_user = @p_sc_act_user, sc_author = @p_sc_author, sc_date_crt = @p_sc_date_crt,
  sc_date_read = @p_sc_date_read, sc_date_sr = @p_sc_date_sr, sc_file_action = @p_sc_file_action,
  sc_file_ind = @p_sc_file_ind, sc_file_no = @p_sc_file_no, sc_folio_no = @p_sc_folio_no, sc_from = @p_sc_from,
  sc_named_url = @p_sc_named_url, sc_no_pages = @p_sc_no_pages, sc_read_status = @p_sc_read_status,
  sc_scan_date = @p_sc_scan_date, sc_scan_user = @p_sc_scan_user, sc_text_word = @p_sc_text_word,
  sc_url = @p_sc_url, sc_work_unit = @p_sc_work_unit, sc_type = @p_sc_type, sc_ref_no = @p_sc_ref_no,
  sc_server = @p_sc_server, sc_info_type = @p_sc_info_type, sc_instructions = @p_sc_instructions
WHERE @p_action = 'Modify' AND sc_id = @p_sc_id;
SELECT @now AS "@p_sc_act_date" WHERE @p_action IN ('Add', 'Modify');

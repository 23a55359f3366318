-- Stand-in for the database procedure: saves one notation. p_action 'Add' inserts it (returning the new no_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_no_act_usr varchar
-- @p_no_act_date datetime OUTPUT
-- @p_no_id int OUTPUT
-- @p_folio_no int
-- @p_no_date datetime
-- @p_no_info7 varchar(4096)
-- @p_no_matter int
-- @p_no_page_no int
-- @p_officer_id varchar(8)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The notation was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_Notations WHERE no_id = @p_no_id AND no_act_date = @p_no_act_date) AND @p_action = 'Modify';
INSERT INTO ls_Notations (folio_no, no_date, no_info7, no_matter, no_page_no, officer_id, no_act_date, no_act_usr)
SELECT @p_folio_no, @p_no_date, @p_no_info7, @p_no_matter, @p_no_page_no, @p_officer_id, @now, @p_no_act_usr WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_no_id" WHERE @p_action = 'Add';
UPDATE ls_Notations SET folio_no = @p_folio_no, no_date = @p_no_date, no_info7 = @p_no_info7, no_matter = @p_no_matter, no_page_no = @p_no_page_no, officer_id = @p_officer_id, no_act_date = @now, no_act_usr = @p_no_act_usr
WHERE @p_action = 'Modify' AND no_id = @p_no_id;
SELECT @now AS "@p_no_act_date";

-- Stand-in for the database procedure: saves one related folio. p_action 'Add' inserts it (returning the new for_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_for_act_user varchar
-- @p_for_act_date datetime OUTPUT
-- @p_for_id int OUTPUT
-- @p_for_comments varchar(256)
-- @p_for_folio_no int
-- @p_for_matter_no int
-- @p_for_reason varchar(1)
-- @p_for_rel_fno int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The related folio was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_RelatedFolios WHERE for_id = @p_for_id AND for_act_date = @p_for_act_date) AND @p_action = 'Modify';
INSERT INTO ls_RelatedFolios (for_comments, for_folio_no, for_matter_no, for_reason, for_rel_fno, for_act_date, for_act_user)
SELECT @p_for_comments, @p_for_folio_no, @p_for_matter_no, @p_for_reason, @p_for_rel_fno, @now, @p_for_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_for_id" WHERE @p_action = 'Add';
UPDATE ls_RelatedFolios SET for_comments = @p_for_comments, for_folio_no = @p_for_folio_no, for_matter_no = @p_for_matter_no, for_reason = @p_for_reason, for_rel_fno = @p_for_rel_fno, for_act_date = @now, for_act_user = @p_for_act_user
WHERE @p_action = 'Modify' AND for_id = @p_for_id;
SELECT @now AS "@p_for_act_date";

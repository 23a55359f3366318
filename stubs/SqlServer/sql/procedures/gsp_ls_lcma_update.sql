-- Stand-in for the database procedure: saves one case. p_action 'Add' inserts it (under the lcma_matter given), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_lcma_act_user varchar
-- @p_lcma_act_date datetime OUTPUT
-- @p_lcma_matter int OUTPUT
-- @p_lcma_desc varchar(50)
-- @p_lcma_doc_directory varchar(128)
-- @p_lcma_last_updated datetime
-- @p_lcma_sec_level varchar(2)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The case was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_MatterCases WHERE lcma_matter = @p_lcma_matter AND lcma_act_date = @p_lcma_act_date) AND @p_action = 'Modify';
INSERT INTO ls_MatterCases (lcma_matter, lcma_desc, lcma_doc_directory, lcma_last_updated, lcma_sec_level, lcma_act_date, lcma_act_user)
SELECT @p_lcma_matter, @p_lcma_desc, @p_lcma_doc_directory, @p_lcma_last_updated, @p_lcma_sec_level, @now, @p_lcma_act_user WHERE @p_action = 'Add';
UPDATE ls_MatterCases SET lcma_desc = @p_lcma_desc, lcma_doc_directory = @p_lcma_doc_directory, lcma_last_updated = @p_lcma_last_updated, lcma_sec_level = @p_lcma_sec_level, lcma_act_date = @now, lcma_act_user = @p_lcma_act_user
WHERE @p_action = 'Modify' AND lcma_matter = @p_lcma_matter;
SELECT @now AS "@p_lcma_act_date";

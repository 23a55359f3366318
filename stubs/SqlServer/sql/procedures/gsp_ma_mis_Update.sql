-- Stand-in for the database procedure: saves one matter issue and records the saved state in its history.
-- p_action 'Add' inserts it (a new issue number), 'Modify' updates p_mis_issue_no if its action date is still
-- the one read (error 50000 if not). The matter must exist.
-- @p_action varchar
-- @p_mis_act_date datetime
-- @p_mis_act_user varchar
-- @p_mis_action varchar
-- @p_mis_date datetime
-- @p_mis_details varchar
-- @p_mis_issue_no int
-- @p_mis_matter_no int
-- @p_mis_status varchar
-- @p_mis_status_date datetime
-- @p_mis_summary varchar
-- @p_mis_type varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || @p_mis_matter_no || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_mis_matter_no);
SELECT 'The matter issue was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Issues WHERE mis_issue_no = @p_mis_issue_no AND mis_act_date = @p_mis_act_date);
INSERT INTO Matter_Issues (mis_act_date, mis_act_user, mis_action, mis_date, mis_details, mis_matter_no, mis_status, mis_status_date, mis_summary, mis_type)
SELECT @now, @p_mis_act_user, @p_mis_action, @p_mis_date, @p_mis_details, @p_mis_matter_no, @p_mis_status, @p_mis_status_date, @p_mis_summary, @p_mis_type
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_mis_issue_no" WHERE @p_action = 'Add';
UPDATE Matter_Issues SET mis_act_date = @now, mis_act_user = @p_mis_act_user, mis_action = @p_mis_action, mis_date = @p_mis_date,
  mis_details = @p_mis_details, mis_matter_no = @p_mis_matter_no, mis_status = @p_mis_status, mis_status_date = @p_mis_status_date,
  mis_summary = @p_mis_summary, mis_type = @p_mis_type
WHERE @p_action = 'Modify' AND mis_issue_no = @p_mis_issue_no;
INSERT INTO Matter_Issue_His (mis_issue_no, mis_act_date, mis_act_user, mis_action, mis_date, mis_details, mis_matter_no, mis_status,
  mis_status_date, mis_summary, mis_type)
SELECT mis_issue_no, mis_act_date, mis_act_user, mis_action, mis_date, mis_details, mis_matter_no, mis_status, mis_status_date, mis_summary, mis_type
FROM Matter_Issues WHERE mis_issue_no = @p_mis_issue_no;

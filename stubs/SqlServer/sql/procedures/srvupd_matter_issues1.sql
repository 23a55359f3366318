-- Stand-in for the database procedure: a reviewer sets the review date of a matter's issues. The matter's
-- review date (cma_review_date) becomes w_review_date, and each of its issues gets a history entry stamped
-- with the review. The matter must exist.
-- @w_matter int
-- @w_login_user varchar
-- @w_review_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || @w_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_matter);
UPDATE Matter SET cma_review_date = @w_review_date, cma_act_user = @w_login_user WHERE cma_matter = @w_matter;
INSERT INTO Matter_Issue_His (mis_issue_no, mis_act_date, mis_act_user, mis_action, mis_date, mis_details, mis_matter_no, mis_status,
  mis_status_date, mis_summary, mis_type, mis_review_date)
SELECT mis_issue_no, @now, @w_login_user, mis_action, mis_date, mis_details, mis_matter_no, mis_status, mis_status_date, mis_summary,
  mis_type, @w_review_date
FROM Matter_Issues WHERE mis_matter_no = @w_matter;

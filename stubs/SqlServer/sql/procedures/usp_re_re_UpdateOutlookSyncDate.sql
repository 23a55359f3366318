-- Stand-in for the database procedure: user p_user's Outlook mail was kept in step with the folios recorded up to
-- p_process_date.
-- @p_process_date datetime
-- @p_user varchar
UPDATE Resources SET re_outlook_sync_date = @p_process_date WHERE re_res_no = @p_user;

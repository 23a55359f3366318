-- Stand-in for the database procedure: the saved search settings p_sss_id if user p_user saved them.
-- @p_sss_id int
-- @p_user varchar
SELECT * FROM Saved_Search_Settings WHERE sss_id = @p_sss_id AND sss_user = @p_user;

-- Stand-in for the database procedure: the search settings user p_user saved, by name.
-- @p_user varchar
SELECT * FROM Saved_Search_Settings WHERE sss_user = @p_user ORDER BY sss_name, sss_id;

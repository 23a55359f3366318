-- Stand-in for the database procedure: stores the saved search-provider logins (XML, '' for none) of resource
-- p_re_res_no.
-- @p_re_res_no varchar
-- @p_re_search_logins varchar
UPDATE Resources SET re_search_logins = @p_re_search_logins WHERE re_res_no = @p_re_res_no;

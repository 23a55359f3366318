-- Stand-in for the database procedure: the Resources rows the action selects; 'ALL' (the only action callers pass) returns every resource.
-- @p_action varchar
SELECT * FROM Resources WHERE @p_action = 'ALL' ORDER BY re_res_no;

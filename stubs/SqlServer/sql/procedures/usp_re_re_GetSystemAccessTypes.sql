-- Stand-in for the database procedure: the system access types of resource p_re_res_no, '|'-separated
-- (re_system_access, e.g. 'P|C'); '' for an unknown resource.
-- @p_re_res_no varchar
SELECT ifnull((SELECT re_system_access FROM Resources WHERE re_res_no = @p_re_res_no), '');

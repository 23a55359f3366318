-- Stand-in for the database procedure: the system access types of resource p_re_res_no (re_system_access, '|'
-- separated, e.g. 'P|A'); none for an unknown resource.
-- @p_re_res_no varchar
SELECT ifnull(re_system_access, '') FROM Resources WHERE re_res_no = @p_re_res_no;

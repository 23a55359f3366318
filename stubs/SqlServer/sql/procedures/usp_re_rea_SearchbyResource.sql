-- Stand-in for the database procedure: the skills of resource p_rea_res_no, by type and attribute.
-- @p_rea_res_no varchar
SELECT * FROM Resource_Attr WHERE rea_res_no = @p_rea_res_no ORDER BY rea_type, rea_attr;

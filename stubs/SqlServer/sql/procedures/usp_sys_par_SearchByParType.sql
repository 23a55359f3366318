-- Stand-in for the database procedure: parameters rows of one type, by code (p_order ASC or DESC, or 'par_num2, par_code':
-- by Par_Num2, then code); p_par_visible 'Y' gives only visible rows, '%' all of them. wt_par_header is 'Y' for a row
-- that heads others of its type (their par_tree_parent is its code).
-- @p_par_type varchar
-- @p_order varchar = 'ASC'
-- @p_par_visible varchar = '%'
SELECT p.*, CASE WHEN EXISTS (SELECT 1 FROM Parameters c WHERE c.Par_Type = p.Par_Type AND c.par_tree_parent = p.Par_Code) THEN 'Y' ELSE 'N' END AS wt_par_header
FROM Parameters p
WHERE Par_Type = @p_par_type AND ifnull(par_visible, '') LIKE @p_par_visible
ORDER BY CASE WHEN lower(@p_order) LIKE 'par_num2%' THEN Par_Num2 END, CASE WHEN upper(@p_order) = 'DESC' THEN Par_Code END DESC, Par_Code;

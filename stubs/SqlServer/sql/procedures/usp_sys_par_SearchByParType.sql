-- Stand-in for the database procedure: parameters rows of one type, by code (p_order ASC or DESC); p_par_visible 'Y' gives only visible
-- rows, '%' all of them.
-- @p_par_type varchar
-- @p_order varchar = 'ASC'
-- @p_par_visible varchar = '%'
SELECT * FROM Parameters
WHERE Par_Type = @p_par_type AND ifnull(par_visible, '') LIKE @p_par_visible
ORDER BY CASE WHEN upper(@p_order) = 'DESC' THEN Par_Code END DESC, Par_Code;

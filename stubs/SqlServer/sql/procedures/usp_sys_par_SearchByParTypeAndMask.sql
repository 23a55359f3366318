-- Stand-in for the database procedure: the Parameters rows of type p_par_type whose code matches the LIKE pattern
-- p_mask (p_include 'Y') or does not match it (p_include 'N'), by code.
-- @p_par_type varchar
-- @p_mask varchar
-- @p_include varchar
SELECT * FROM Parameters WHERE Par_Type = @p_par_type AND (Par_Code LIKE @p_mask) = (@p_include = 'Y') ORDER BY Par_Code;

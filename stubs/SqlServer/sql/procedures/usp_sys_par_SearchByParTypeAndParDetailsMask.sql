-- Stand-in for the database procedure: the Parameters rows of type p_par_type whose details 1 to 4 match the LIKE
-- patterns p_par_details_1_mask to p_par_details_4_mask (an empty or NULL pattern matches anything), by code.
-- @p_par_type varchar
-- @p_par_details_1_mask varchar
-- @p_par_details_2_mask varchar
-- @p_par_details_3_mask varchar
-- @p_par_details_4_mask varchar
SELECT * FROM Parameters WHERE Par_Type = @p_par_type
  AND (ifnull(@p_par_details_1_mask, '') = '' OR par_details_1 LIKE @p_par_details_1_mask)
  AND (ifnull(@p_par_details_2_mask, '') = '' OR par_details_2 LIKE @p_par_details_2_mask)
  AND (ifnull(@p_par_details_3_mask, '') = '' OR par_details_3 LIKE @p_par_details_3_mask)
  AND (ifnull(@p_par_details_4_mask, '') = '' OR par_details_4 LIKE @p_par_details_4_mask)
ORDER BY Par_Code;

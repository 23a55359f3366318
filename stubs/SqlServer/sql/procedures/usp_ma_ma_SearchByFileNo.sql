-- Stand-in for the database procedure: the attribute values of a file ('M' matter, 'Q' enquiry, 'C' entity).
-- @p_ma_file_ind varchar
-- @p_ma_file_no int
SELECT * FROM VMatter_Att_Values WHERE ma_file_ind = @p_ma_file_ind AND ma_matter = @p_ma_file_no ORDER BY ma_field_id, ma_ID;

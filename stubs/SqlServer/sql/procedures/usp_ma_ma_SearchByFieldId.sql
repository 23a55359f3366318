-- Stand-in for the database procedure: a matter's values of one attribute (field id, or field id:row for
-- the rows of a repeating attribute).
-- @p_ma_field_id varchar
-- @p_ma_file_no int
SELECT * FROM VMatter_Att_Values WHERE ma_file_ind = 'M' AND ma_matter = @p_ma_file_no
  AND (ma_field_id = @p_ma_field_id OR ma_field_id LIKE @p_ma_field_id || ':%') ORDER BY ma_field_id, ma_ID;

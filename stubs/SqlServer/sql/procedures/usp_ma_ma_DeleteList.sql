-- Stand-in for the database procedure: deletes a file's values of the attributes that p_names lists
-- (comma-separated field ids; a repeating attribute's rows field id:row go with it).
-- @p_file_ind varchar
-- @p_file_no int
-- @p_names varchar
DELETE FROM Matter_Att_Values WHERE ma_file_ind = @p_file_ind AND ma_matter = @p_file_no
  AND (instr(',' || replace(@p_names, ' ', '') || ',', ',' || ma_field_id || ',') > 0
       OR (instr(ma_field_id, ':') > 0 AND instr(',' || replace(@p_names, ' ', '') || ',', ',' || substr(ma_field_id, 1, instr(ma_field_id, ':') - 1) || ',') > 0));

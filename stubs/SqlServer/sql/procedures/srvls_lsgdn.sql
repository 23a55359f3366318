-- Stand-in for the database procedure: generates a matter's document numbers (ls_DocumentNumbers): w_number with
-- the w_length characters from position w_st_position (1 the first) replaced by a counter, zero-padded, from
-- w_num_start to w_num_last by w_num_inc; numbers the matter already has stay. Error 50000 for an increment below 1.
-- @w_matter_no int
-- @w_number varchar
-- @w_st_position int
-- @w_length int
-- @w_num_start int
-- @w_num_inc int
-- @w_num_last int
SELECT 'The increment must be 1 or more.' AS "@error" WHERE ifnull(@w_num_inc, 0) < 1;
WITH RECURSIVE n(x) AS (SELECT @w_num_start UNION ALL SELECT x + @w_num_inc FROM n WHERE x + @w_num_inc <= @w_num_last)
INSERT OR IGNORE INTO ls_DocumentNumbers (vd_matter, vd_no)
SELECT @w_matter_no, substr(@w_number, 1, @w_st_position - 1) || printf('%0*d', @w_length, x) || substr(@w_number, @w_st_position + @w_length)
FROM n WHERE x <= @w_num_last;

-- Stand-in for the database procedure: the movements of one item (file indicator, number and part), latest first.
-- @p_mv_item_type varchar
-- @p_mv_item_no int
-- @p_mv_part_no int
SELECT * FROM Movements WHERE mv_item_type = @p_mv_item_type AND mv_item_no = @p_mv_item_no AND mv_part_no = ifnull(@p_mv_part_no, 0)
ORDER BY mv_date_moved DESC, mv_ID DESC;

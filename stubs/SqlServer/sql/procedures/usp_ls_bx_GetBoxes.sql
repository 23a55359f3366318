-- Stand-in for the database procedure: the evidence boxes of a matter, by box number.
-- @p_bx_matter_no int
SELECT * FROM ls_Boxes WHERE bx_matter_no = @p_bx_matter_no ORDER BY bx_box_no;

-- Stand-in for the database procedure: the evidence box of a matter with that box number (BoxDataSet.Boxes).
-- @p_bx_matter_no int
-- @p_bx_box_no varchar
SELECT * FROM ls_Boxes WHERE bx_matter_no = @p_bx_matter_no AND bx_box_no = @p_bx_box_no;

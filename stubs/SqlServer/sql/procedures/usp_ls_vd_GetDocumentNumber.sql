-- Stand-in for the database procedure: a matter's document number p_vd_no, if generated (DocNoDataSet.DocsNos).
-- @p_vd_matter int
-- @p_vd_no varchar
SELECT * FROM ls_DocumentNumbers WHERE vd_matter = @p_vd_matter AND vd_no = @p_vd_no;

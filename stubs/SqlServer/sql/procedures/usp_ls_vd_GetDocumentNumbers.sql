-- Stand-in for the database procedure: the document numbers of a matter.
-- @p_vd_matter int
SELECT * FROM ls_DocumentNumbers WHERE vd_matter = @p_vd_matter ORDER BY vd_no;

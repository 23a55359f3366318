-- Stand-in for the database procedure: the document numbers of a matter from p_from to p_to (id, then number).
-- @p_vd_matter int
-- @p_from varchar
-- @p_to varchar
SELECT vd_id, vd_no FROM ls_DocumentNumbers WHERE vd_matter = @p_vd_matter AND vd_no BETWEEN @p_from AND @p_to ORDER BY vd_no;

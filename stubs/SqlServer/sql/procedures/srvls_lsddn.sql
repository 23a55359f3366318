-- Stand-in for the database procedure: deletes the document numbers of a matter from w_docf to w_doct.
-- @w_matter_no int
-- @w_docf varchar
-- @w_doct varchar
DELETE FROM ls_DocumentNumbers WHERE vd_matter = @w_matter_no AND vd_no BETWEEN @w_docf AND @w_doct;

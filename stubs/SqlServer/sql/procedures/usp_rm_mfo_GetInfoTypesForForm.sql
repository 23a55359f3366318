-- Stand-in for the database procedure: the folios of matter p_matter of information type p_info_type (mfo_info_type)
-- for a form, oldest first, each with the matter's description.
-- @p_matter int
-- @p_info_type varchar
SELECT f.*, m.cma_desc AS matter_desc
FROM Matter_Folios f LEFT JOIN Matter m ON m.cma_matter = f.mfo_matter
WHERE f.mfo_matter = @p_matter AND f.mfo_info_type = @p_info_type
ORDER BY f.mfo_date_crt, f.Folio_No;

-- Stand-in for the database procedure: the attendances of one person (entity) over all matters, with the
-- matter's description.
-- @p_cmat_person varchar
SELECT a.*, c.cm_name AS wt_person_name, m.cma_desc AS wt_matter_desc
FROM Matter_Attendances a LEFT JOIN Client c ON c.cm_client_no = a.cmat_person LEFT JOIN Matter m ON m.cma_matter = a.cmat_matter
WHERE a.cmat_person = @p_cmat_person ORDER BY a.cmat_matter, a.cmat_id;

-- Stand-in for the database procedure: the attendances of a matter (MatterAttendancesSearchDataSet), with the
-- attending person's name.
-- @p_cmat_matter int
SELECT a.*, c.cm_name AS wt_person_name, m.cma_desc AS wt_matter_desc
FROM Matter_Attendances a LEFT JOIN Client c ON c.cm_client_no = a.cmat_person LEFT JOIN Matter m ON m.cma_matter = a.cmat_matter
WHERE a.cmat_matter = @p_cmat_matter ORDER BY a.cmat_id;

-- Stand-in for the database procedure: the template of a file: a matter's ('M') work type, an enquiry's
-- ('Q') type; no row for an unknown file.
-- @p_file_ind varchar
-- @p_file_no int
SELECT cma_work_typ FROM Matter WHERE @p_file_ind = 'M' AND cma_matter = @p_file_no
UNION ALL SELECT nce_type FROM NewClient WHERE @p_file_ind = 'Q' AND nce_enq_no = @p_file_no;

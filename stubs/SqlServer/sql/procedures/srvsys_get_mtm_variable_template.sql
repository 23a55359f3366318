-- Stand-in for the database procedure: the template whose work attributes a file's variables take: that of
-- the template parameter (TM) of the file's template in its Par_parent, else the file's template itself.
-- @p_file_ind varchar
-- @p_file_no int
SELECT ifnull((SELECT nullif(Par_parent, '') FROM Parameters WHERE Par_Type = 'TM' AND Par_Code = t.template), t.template) FROM (
  SELECT cma_work_typ AS template FROM Matter WHERE @p_file_ind = 'M' AND cma_matter = @p_file_no
  UNION ALL SELECT nce_type FROM NewClient WHERE @p_file_ind = 'Q' AND nce_enq_no = @p_file_no) t;

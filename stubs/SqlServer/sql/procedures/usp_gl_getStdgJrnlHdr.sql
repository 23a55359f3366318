-- Stand-in for the database procedure: standing journal headers by journal number, at most p_max_records. p_type
-- 'ALL' takes every one, 'JOURNAL' the one of p_jrnl_no, 'NEXTREVIEW' those due for review on or before
-- p_next_review.
-- @p_type varchar
-- @p_jrnl_no varchar
-- @p_next_review datetime
-- @p_max_records int
SELECT * FROM Standing_Journal
WHERE @p_type = 'ALL'
   OR (@p_type = 'JOURNAL' AND glsh_jrnl_no = @p_jrnl_no)
   OR (@p_type = 'NEXTREVIEW' AND glsh_date_re <= @p_next_review)
ORDER BY glsh_jrnl_no LIMIT @p_max_records;

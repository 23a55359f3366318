-- Stand-in for the database procedure: the referrals of a list of folios (ref_file_ind F) and of cabinets
-- (ref_file_ind C), each list comma-separated.
-- @p_folio_nos varchar
-- @p_cabinet_nos varchar
SELECT * FROM File_Referrals
WHERE ref_file_ind = 'F' AND instr(',' || ifnull(@p_folio_nos, '') || ',', ',' || ref_file_no || ',') > 0
   OR ref_file_ind = 'C' AND instr(',' || ifnull(@p_cabinet_nos, '') || ',', ',' || ref_file_no || ',') > 0
ORDER BY ref_id;

-- Stand-in for the database function: stand-in's own helper for the records procedures (not a function the code calls): the security level of the
-- item a file indicator and number name (S subject file, M matter, F folio; '' for others and unknown items).
-- @file_ind varchar
-- @file_no varchar
SELECT ifnull(CASE @file_ind
  WHEN 'S' THEN (SELECT f_sec_level FROM Files WHERE f_File_No = CAST(@file_no AS int))
  WHEN 'M' THEN (SELECT cma_sec_level FROM Matter WHERE cma_matter = CAST(@file_no AS int))
  WHEN 'F' THEN (SELECT mfo_sec_level FROM Matter_Folios WHERE Folio_No = CAST(@file_no AS int))
END, '')

-- Stand-in for the database function: stand-in's own helper for the records procedures (not a function the code calls): the description of the
-- item a file indicator and number name (C entity by cm_file_no, D deed, S subject file, T tech library item,
-- M matter, F folio), NULL when there is no such item.
-- @file_ind varchar
-- @file_no varchar
SELECT CASE @file_ind
  WHEN 'C' THEN (SELECT cm_init_name FROM Client WHERE cm_file_no = CAST(@file_no AS int))
  WHEN 'D' THEN (SELECT ifnull(dr_details, '') FROM Deeds WHERE dr_RSN = CAST(@file_no AS int))
  WHEN 'S' THEN (SELECT ifnull(f_desc7, '') FROM Files WHERE f_File_No = CAST(@file_no AS int))
  WHEN 'T' THEN (SELECT ifnull(tl_desc7, '') FROM Tech_Library WHERE Item_No = CAST(@file_no AS int))
  WHEN 'M' THEN (SELECT ifnull(cma_desc, '') FROM Matter WHERE cma_matter = CAST(@file_no AS int))
  WHEN 'F' THEN (SELECT 'Folio ' || Folio_No FROM Matter_Folios WHERE Folio_No = CAST(@file_no AS int))
END

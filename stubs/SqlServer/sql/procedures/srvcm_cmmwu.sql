-- Stand-in for the database procedure: where a matter is used - the names of the tables holding rows of it,
-- comma separated in w_table (empty when none).
-- @w_cma_matter int
-- @w_table varchar OUTPUT
SELECT ifnull(trim(
    CASE WHEN EXISTS (SELECT 1 FROM Cost_History WHERE mc_matter = @w_cma_matter) THEN 'Cost_History, ' ELSE '' END ||
    CASE WHEN EXISTS (SELECT 1 FROM Trust_History WHERE mt_matter = @w_cma_matter) THEN 'Trust_History, ' ELSE '' END ||
    CASE WHEN EXISTS (SELECT 1 FROM Bill_History WHERE mb_matter = @w_cma_matter) THEN 'Bill_History, ' ELSE '' END ||
    CASE WHEN EXISTS (SELECT 1 FROM Matter_Folios WHERE mfo_matter = @w_cma_matter) THEN 'Matter_Folios, ' ELSE '' END ||
    CASE WHEN EXISTS (SELECT 1 FROM Diary WHERE di_matter = @w_cma_matter) THEN 'Diary, ' ELSE '' END ||
    CASE WHEN EXISTS (SELECT 1 FROM To_Do_List WHERE tdl_ref_ind = 'M' AND tdl_ref_no = CAST(@w_cma_matter AS text)) THEN 'To_Do_List, ' ELSE '' END ||
    CASE WHEN EXISTS (SELECT 1 FROM Matter WHERE cma_master = @w_cma_matter) THEN 'Matter, ' ELSE '' END, ', '), '') AS "@w_table";

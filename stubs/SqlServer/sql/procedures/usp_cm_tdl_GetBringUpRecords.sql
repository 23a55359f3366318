-- Stand-in for the database procedure (the code spells it usp_cm_tdl_GetBringUpRecords and
-- usp_cm_tdl_GetBringupRecords): the open bring-ups whose numbers p_ids lists, comma-separated.
-- @p_ids varchar
SELECT * FROM vw_BringUps
WHERE wt_actioned = 'N' AND instr(',' || replace(@p_ids, ' ', '') || ',', ',' || tdl_item_no || ',') > 0
ORDER BY tdl_item_no;

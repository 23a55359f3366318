-- Stand-in for the database procedure: the bring-up flags of the workbench's file note on matter w_matter for author
-- w_author, as one row: bup_flag 'Y' when the author has bring-ups of the matter (To_Do_List, tdl_ref_ind 'M'),
-- else 'N', with their count, the next one's item number, limit date and details.
-- @w_matter int
-- @w_author varchar
SELECT CASE WHEN count(*) > 0 THEN 'Y' ELSE 'N' END AS bup_flag, count(*) AS bup_count, n.tdl_item_no, n.tdl_limit_date, n.tdl_details
FROM To_Do_List t
LEFT JOIN (SELECT tdl_item_no, tdl_limit_date, tdl_details FROM To_Do_List WHERE tdl_ref_ind = 'M' AND tdl_ref_no = CAST(@w_matter AS text)
  AND tdl_officer = @w_author ORDER BY tdl_limit_date, tdl_item_no LIMIT 1) n ON 1 = 1
WHERE t.tdl_ref_ind = 'M' AND t.tdl_ref_no = CAST(@w_matter AS text) AND t.tdl_officer = @w_author;

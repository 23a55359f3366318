-- Stand-in for the database procedure: deletes one file part (and its location status) if its action date is
-- still the one read (error 50000 if not).
-- @p_action varchar
-- @p_fip_act_date datetime
-- @p_fip_act_user varchar
-- @p_fip_id int
SELECT 'The file part was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM File_Parts WHERE fip_ID = @p_fip_id AND fip_act_date = @p_fip_act_date);
DELETE FROM File_Parts_Current WHERE EXISTS (SELECT 1 FROM File_Parts p WHERE p.fip_ID = @p_fip_id AND p.fip_File_Ind = fipc_file_ind
  AND p.fip_File_No = fipc_file_no AND p.fip_part_No = fipc_part_no);
DELETE FROM File_Parts WHERE fip_ID = @p_fip_id;

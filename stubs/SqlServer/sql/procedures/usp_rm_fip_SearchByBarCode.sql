-- Stand-in for the database procedure: the file part of a bar code, as usp_rm_fip_SearchByFileNo gives parts.
-- @p_fip_bc bigint
-- @p_max_records int
SELECT p.*, dbo.fn_rm_item_name(p.fip_File_Ind, p.fip_File_No) AS item_desc, c.fipc_on_loc, c.fipc_date_loc,
  (SELECT mv_to FROM Movements WHERE mv_item_type = p.fip_File_Ind AND mv_item_no = p.fip_File_No AND mv_part_no = p.fip_part_No
    ORDER BY mv_ID DESC LIMIT 1) AS mv_to
FROM File_Parts p LEFT JOIN File_Parts_Current c ON c.fipc_file_ind = p.fip_File_Ind AND c.fipc_file_no = p.fip_File_No AND c.fipc_part_no = p.fip_part_No
WHERE p.fip_bc = @p_fip_bc
ORDER BY p.fip_File_Ind, p.fip_File_No, p.fip_part_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

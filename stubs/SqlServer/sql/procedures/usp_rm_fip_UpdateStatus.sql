-- Stand-in for the database procedure: records the location status of a file part (indicator, number, part) and
-- its date.
-- @p_fipc_on_loc varchar
-- @p_fipc_date_loc datetime
-- @p_fip_File_Ind varchar
-- @p_fip_File_No int
-- @p_fip_part_No int
-- @p_user_id varchar
INSERT OR REPLACE INTO File_Parts_Current (fipc_file_ind, fipc_file_no, fipc_part_no, fipc_on_loc, fipc_date_loc, fipc_act_user)
VALUES (@p_fip_File_Ind, @p_fip_File_No, @p_fip_part_No, @p_fipc_on_loc, @p_fipc_date_loc, @p_user_id);

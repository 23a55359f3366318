-- Stand-in for the database procedure: the estimated disbursements of a file (p_mde_file_ind 'M' a matter).
-- @p_mde_file_ind varchar
-- @p_mde_file_no int
SELECT * FROM Matter_Est_Disbursements WHERE mde_file_ind = @p_mde_file_ind AND mde_file_no = @p_mde_file_no ORDER BY mde_id;

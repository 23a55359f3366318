-- Stand-in for the database procedure: whether user p_user_id may file a folio on file p_file_ind p_file_no, as a
-- bit: a client web user (system access C) only on a matter it sees (fn_GetMatterIdsByUser), another user on any.
-- @p_user_id varchar
-- @p_file_ind varchar
-- @p_file_no int
SELECT bit_value FROM Bit_Values WHERE bit_value =
  (NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_user_id AND instr('|' || upper(ifnull(re_system_access, '')) || '|', '|C|') > 0)
   OR (@p_file_ind = 'M' AND @p_file_no IN (SELECT ID FROM dbo.fn_GetMatterIdsByUser(@p_user_id))));

-- Stand-in for the database procedure: whether resource p_login_user is a system administrator (access type 'A'
-- among its '|' separated re_system_access), as a bit.
-- @p_login_user varchar
SELECT bit_value FROM Bit_Values WHERE bit_value = EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_login_user
  AND instr('|' || upper(ifnull(re_system_access, '')) || '|', '|A|') > 0);

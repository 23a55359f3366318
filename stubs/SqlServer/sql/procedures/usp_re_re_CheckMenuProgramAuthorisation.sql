-- Stand-in for the database procedure: whether user p_user_id may run program p_prg_code, as a bit: an administrator
-- (access type 'A') may run any program, another user one that its own Security records, or those of its default
-- user (type '1'), grant (type 'P', sec_program the program code).
-- @p_user_id varchar
-- @p_prg_code varchar
SELECT bit_value FROM Bit_Values WHERE bit_value =
  (EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_user_id
           AND instr('|' || upper(ifnull(re_system_access, '')) || '|', '|A|') > 0)
   OR EXISTS (SELECT 1 FROM Security WHERE sec_type = 'P' AND sec_program = @p_prg_code
              AND (sec_user_id = @p_user_id OR sec_user_id IN
                   (SELECT sec_program FROM Security WHERE sec_user_id = @p_user_id AND sec_type = '1'))));

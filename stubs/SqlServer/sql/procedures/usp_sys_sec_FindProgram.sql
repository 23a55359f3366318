-- Stand-in for the database procedure: the programs whose title contains p_program_name that user p_user_id may run
-- (an administrator any, another user those its Security records or its default user's grant), by title.
-- @p_user_id varchar
-- @p_program_name varchar
SELECT prg_code, prg_title, prg_program, prg_type, prg_help FROM Programs
WHERE prg_title LIKE '%' || @p_program_name || '%'
  AND (EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_user_id
               AND instr('|' || upper(ifnull(re_system_access, '')) || '|', '|A|') > 0)
       OR EXISTS (SELECT 1 FROM Security WHERE sec_type = 'P' AND sec_program = prg_code
                  AND (sec_user_id = @p_user_id OR sec_user_id IN
                       (SELECT sec_program FROM Security WHERE sec_user_id = @p_user_id AND sec_type = '1'))))
ORDER BY prg_title, prg_code;

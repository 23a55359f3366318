-- Stand-in for the database procedure: the programs whose title matches the LIKE pattern p_program_name (a plain
-- text matches anywhere in the title), by title; with p_filter_security 1 only those user p_user_id may run (as
-- usp_re_re_CheckMenuProgramAuthorisation decides).
-- @p_user_id varchar
-- @p_program_name varchar
-- @p_filter_security bit
SELECT * FROM Programs
WHERE prg_title LIKE CASE WHEN instr(@p_program_name, '%') > 0 THEN @p_program_name ELSE '%' || @p_program_name || '%' END
  AND (@p_filter_security = 0
       OR EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_user_id
                  AND instr('|' || upper(ifnull(re_system_access, '')) || '|', '|A|') > 0)
       OR EXISTS (SELECT 1 FROM Security WHERE sec_type = 'P' AND sec_program = prg_code
                  AND (sec_user_id = @p_user_id OR sec_user_id IN
                       (SELECT sec_program FROM Security WHERE sec_user_id = @p_user_id AND sec_type = '1'))))
ORDER BY prg_title, prg_code;

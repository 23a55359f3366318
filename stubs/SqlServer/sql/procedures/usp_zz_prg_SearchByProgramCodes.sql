-- Stand-in for the database procedure: the programs whose codes are in the comma-separated list p_program_codes.
-- @p_program_codes varchar
SELECT * FROM Programs WHERE instr(',' || replace(@p_program_codes, ' ', '') || ',', ',' || prg_code || ',') > 0
ORDER BY prg_code;

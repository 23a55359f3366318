-- Stand-in for the database procedure: the prompts (ProgramParameters) of the queries or programs whose codes are in
-- the comma-separated list p_pp_prg_codes, by code and order.
-- @p_pp_prg_codes varchar
SELECT * FROM ProgramParameters
WHERE instr(',' || replace(@p_pp_prg_codes, ' ', '') || ',', ',' || pp_prg_code || ',') > 0
ORDER BY pp_prg_code, CAST(pp_order AS integer), pp_ID;

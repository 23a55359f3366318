-- Stand-in for the database procedure: the parameters (prompts) of program p_prg_code, in order.
-- @p_prg_code varchar
SELECT * FROM ProgramParameters WHERE pp_prg_code = @p_prg_code ORDER BY CAST(pp_order AS integer), pp_ID;

-- Stand-in for the database procedure: the prompts (ProgramParameters) of query or program p_pp_prg_code, in order.
-- @p_pp_prg_code varchar
SELECT * FROM ProgramParameters WHERE pp_prg_code = @p_pp_prg_code ORDER BY CAST(pp_order AS integer), pp_ID;

-- Stand-in for the database procedure: the saved layout of program p_pl_code.
-- @p_pl_code varchar
SELECT * FROM ProgramLayout WHERE pl_code = @p_pl_code;

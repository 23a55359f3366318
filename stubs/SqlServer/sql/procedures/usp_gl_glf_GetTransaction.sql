-- Stand-in for the database procedure: one GL transaction by its id.
-- @p_glf_id int
SELECT * FROM gl_history WHERE glf_ID = @p_glf_id;

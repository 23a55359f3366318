-- Stand-in for the database procedure: the Hotdocs variable mappings of a template.
-- @p_hdv_template varchar
SELECT * FROM Hotdocs_Variables WHERE hdv_template = @p_hdv_template ORDER BY hdv_variable, hdv_id;

-- Stand-in for the database procedure: one Hotdocs variable mapping by its id.
-- @p_hdv_id int
SELECT * FROM Hotdocs_Variables WHERE hdv_id = @p_hdv_id;

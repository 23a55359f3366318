-- Stand-in for the database procedure: one budget (performance) note by its id.
-- @p_gl_pn_id int
SELECT * FROM BudgetNotes WHERE pn_id = @p_gl_pn_id;

-- Stand-in for the database procedure: one investment by its id.
-- @p_cmi_id int
SELECT i.* FROM Investments i
WHERE i.cmi_id = @p_cmi_id;

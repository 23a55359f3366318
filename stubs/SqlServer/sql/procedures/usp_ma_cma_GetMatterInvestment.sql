-- Stand-in for the database procedure: one investment of a matter by its investment number.
-- @p_cmi_matter int
-- @p_cmi_min int
SELECT i.* FROM Investments i
WHERE i.cmi_matter = @p_cmi_matter AND i.cmi_min = @p_cmi_min;

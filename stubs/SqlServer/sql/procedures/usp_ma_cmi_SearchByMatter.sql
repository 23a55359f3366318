-- Stand-in for the database procedure: the investments of a matter (at most p_max_records), by investment
-- number.
-- @p_cmi_matter int
-- @p_max_records int = 0
SELECT i.* FROM Investments i
WHERE i.cmi_matter = @p_cmi_matter
ORDER BY i.cmi_min
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

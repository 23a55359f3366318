-- Stand-in for the database procedure: the parties of a matter.
-- @p_pa_matter_no int
SELECT * FROM ls_Parties WHERE pa_matter_no = @p_pa_matter_no ORDER BY pa_id;

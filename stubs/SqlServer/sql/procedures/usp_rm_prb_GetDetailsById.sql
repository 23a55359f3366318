-- Stand-in for the database procedure: the branded template variant p_prb_id's own row
-- (PrecedentRegSearchDataSet.Precedent_Reg_Brand).
-- @p_prb_id int
SELECT * FROM Precedent_Reg_Brand WHERE prb_id = @p_prb_id;

-- Stand-in for the database procedure: the branded template variant p_prb_id, as the register's searches
-- return it.
-- @p_prb_id int
SELECT * FROM Precedent_Reg_Search WHERE prb_id = @p_prb_id;

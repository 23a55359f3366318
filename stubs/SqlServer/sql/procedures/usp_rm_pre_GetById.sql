-- Stand-in for the database procedure: the template with id p_pre_id, as the register's searches return it.
-- @p_pre_id int
SELECT * FROM Precedent_Reg_Search WHERE pre_ID = @p_pre_id AND w_isbranded = 0;

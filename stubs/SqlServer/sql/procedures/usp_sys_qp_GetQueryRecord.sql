-- Stand-in for the database procedure: the user-defined query of id p_qp_id.
-- @p_qp_id int
SELECT * FROM UserQuery WHERE qp_id = @p_qp_id;

-- Stand-in for the database procedure: one transit register entry by its id.
-- @p_cmt_id int
SELECT * FROM Transit_Reg WHERE cmt_id = @p_cmt_id;

-- Stand-in for the database procedure: one imported bank statement's header.
-- @p_bshd_id int
SELECT * FROM GL_Bank_Statement_Head WHERE bshd_id = @p_bshd_id;

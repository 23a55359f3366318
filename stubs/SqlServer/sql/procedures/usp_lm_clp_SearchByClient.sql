-- Stand-in for the database procedure: a client's percentage matters with the matters' descriptions.
-- @p_client_no varchar
SELECT p.*, m.cma_desc FROM Client_Matters_PC p LEFT JOIN Matter m ON m.cma_matter = p.clp_matter_no
WHERE p.clp_client_no = @p_client_no ORDER BY p.clp_matter_no, p.clp_id;

-- Stand-in for the database procedure: the resources who act on the matters of client (entity) p_client, as
-- partner, lawyer (cma_ppl) or paralegal, by resource number, at most p_max_records of them.
-- @p_client varchar
-- @p_max_records int
SELECT * FROM Resources WHERE re_res_no IN
  (SELECT cma_partner FROM Matter WHERE cma_client = @p_client UNION SELECT cma_ppl FROM Matter WHERE cma_client = @p_client
   UNION SELECT cma_paralegal FROM Matter WHERE cma_client = @p_client)
ORDER BY re_res_no LIMIT @p_max_records;

-- Stand-in for the database procedure: the resources who act (as partner, lawyer or paralegal) on those matters of
-- client p_client that are open to client web access (cma_client_web_access 'Y'), at most p_max_records of them.
-- @p_client varchar
-- @p_max_records int
SELECT * FROM Resources WHERE re_res_no IN
  (SELECT cma_partner FROM Matter WHERE cma_client = @p_client AND cma_client_web_access = 'Y'
   UNION SELECT cma_ppl FROM Matter WHERE cma_client = @p_client AND cma_client_web_access = 'Y'
   UNION SELECT cma_paralegal FROM Matter WHERE cma_client = @p_client AND cma_client_web_access = 'Y')
ORDER BY re_res_no LIMIT @p_max_records;

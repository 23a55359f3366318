-- Stand-in for the database procedure: the clients billed a percentage of revenue (those with percentage matters), with
-- their names and number of such matters.
SELECT p.clp_client_no AS cm_client_no, c.cm_name, count(*) AS matters
FROM Client_Matters_PC p LEFT JOIN Client c ON c.cm_client_no = p.clp_client_no
GROUP BY p.clp_client_no, c.cm_name ORDER BY p.clp_client_no;

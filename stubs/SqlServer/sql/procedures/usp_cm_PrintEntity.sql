-- Stand-in for the database procedure: the print details of a list of entities (p_list, comma-separated client
-- numbers), in the list's order: each Client row with its attributes as one comma-separated list.
-- @p_list varchar
SELECT c.*, (SELECT group_concat(a.cl_type || ':' || a.cl_attr, ',') FROM EntityAttributes a WHERE a.cl_client_no = c.cm_client_no) AS attributes
FROM Client c
WHERE instr(',' || replace(ifnull(@p_list, ''), ' ', '') || ',', ',' || c.cm_client_no || ',') > 0
ORDER BY instr(',' || replace(ifnull(@p_list, ''), ' ', '') || ',', ',' || c.cm_client_no || ',');

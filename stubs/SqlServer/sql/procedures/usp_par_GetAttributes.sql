-- Stand-in for the database procedure: the attributes held by entities: each type and code of EntityAttributes,
-- with its description (the parameter of that type and code) and the number of entities that hold it, by type
-- and code.
SELECT a.cl_type, a.cl_attr, p.Par_Descript AS par_descript, count(DISTINCT a.cl_client_no) AS entities
FROM EntityAttributes a LEFT JOIN Parameters p ON p.Par_Type = a.cl_type AND p.Par_Code = a.cl_attr
GROUP BY a.cl_type, a.cl_attr ORDER BY a.cl_type, a.cl_attr;

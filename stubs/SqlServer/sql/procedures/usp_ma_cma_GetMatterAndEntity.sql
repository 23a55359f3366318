-- Stand-in for the database procedure: a matter's description with its client's name.
-- @p_cma_matter int
SELECT m.cma_matter, m.cma_desc, m.cma_client, coalesce(nullif(c.cm_init_name, ''), c.cm_name, '') AS cm_init_name
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client WHERE m.cma_matter = @p_cma_matter;

-- Stand-in for the database procedure: the possible conflicts of an entity: each matter it is a party to (with
-- its party type) or the client of, with the matter's description, status, client and partner.
-- @p_cmp_person varchar
SELECT m.cma_matter, m.cma_desc, m.cma_status, m.cma_client, c.cm_init_name AS client_name, m.cma_partner, m.cma_date_op,
  m.cma_date_cl, p.cmp_type AS party_type, p.cmp_remarks
FROM VMatterParty1 p JOIN Matter m ON m.cma_matter = p.cmp_matter LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE p.cmp_person = @p_cmp_person AND ifnull(p.cmp_party_ind, 'M') = 'M'
UNION ALL
SELECT m.cma_matter, m.cma_desc, m.cma_status, m.cma_client, c.cm_init_name, m.cma_partner, m.cma_date_op, m.cma_date_cl, 'Client', ''
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE m.cma_client = @p_cmp_person
ORDER BY 1;

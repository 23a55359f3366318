-- Stand-in for the database procedure: the matters a client web user sees (CWA_Resource_Matters, the view
-- of the matters mapped to the user and those their entity's client access grants), with their client, lawyer,
-- stage (status) and last activity.
-- @p_re_res_no varchar
SELECT m.cma_matter AS MatterNo, m.cma_desc AS MatterDescription, m.cma_client AS ClientNo, r.re_descript AS Lawyer, m.cma_status AS Stage,
  h.mc_date AS LastActivity
FROM Matter m JOIN (SELECT DISTINCT cw_matter FROM CWA_Resource_Matters WHERE cw_res_no = @p_re_res_no) w ON w.cw_matter = m.cma_matter
LEFT JOIN Resources r ON r.re_res_no = m.cma_ppl
LEFT JOIN Cost_History h ON h.mc_ID = (SELECT x.mc_ID FROM Cost_History x WHERE x.mc_matter = m.cma_matter ORDER BY x.mc_date DESC LIMIT 1)
ORDER BY m.cma_matter;

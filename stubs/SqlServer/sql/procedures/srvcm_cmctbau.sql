-- Stand-in for the database procedure: aged work in progress by author: the costs not yet billed or written off
-- (Cost_History, bill flag empty) of author p_res_no (mc_ppl) and work unit p_wu (mc_work_unit), each filter applied
-- when not empty, one row per author and matter with the matter's description and client, aged by their date as at
-- today: current (under 30 days), 30, 60 and 90 days and over, and the total.
-- @p_wu varchar
-- @p_res_no varchar
SELECT h.mc_ppl, h.mc_matter, m.cma_desc, m.cma_client,
  round(sum(CASE WHEN julianday('now', 'localtime') - julianday(date(h.mc_date)) < 30 THEN ifnull(h.mc_amount, 0) ELSE 0 END), 2) AS current_wip,
  round(sum(CASE WHEN julianday('now', 'localtime') - julianday(date(h.mc_date)) >= 30
    AND julianday('now', 'localtime') - julianday(date(h.mc_date)) < 60 THEN ifnull(h.mc_amount, 0) ELSE 0 END), 2) AS days_30,
  round(sum(CASE WHEN julianday('now', 'localtime') - julianday(date(h.mc_date)) >= 60
    AND julianday('now', 'localtime') - julianday(date(h.mc_date)) < 90 THEN ifnull(h.mc_amount, 0) ELSE 0 END), 2) AS days_60,
  round(sum(CASE WHEN julianday('now', 'localtime') - julianday(date(h.mc_date)) >= 90 THEN ifnull(h.mc_amount, 0) ELSE 0 END), 2) AS days_90,
  round(sum(ifnull(h.mc_amount, 0)), 2) AS total
FROM Cost_History h LEFT JOIN Matter m ON m.cma_matter = h.mc_matter
WHERE ifnull(h.mc_bill_flag, '') = '' AND (ifnull(@p_res_no, '') = '' OR h.mc_ppl = @p_res_no)
  AND (ifnull(@p_wu, '') = '' OR h.mc_work_unit = @p_wu)
GROUP BY h.mc_ppl, h.mc_matter, m.cma_desc, m.cma_client ORDER BY h.mc_ppl, h.mc_matter;

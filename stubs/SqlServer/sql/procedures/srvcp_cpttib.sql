-- Stand-in for the database procedure: the trust transfers that could pay bills: each bill still owing on a matter that
-- holds trust money, with the transfer suggested (the bill's balance, at most what the matter holds). w_action 'All'
-- takes every matter, 'Matter' the matter w_key, 'Lawyer' the matters of the person responsible w_key, 'WorkUnit' the
-- matters of office w_key.
-- @w_action varchar
-- @w_key varchar
SELECT o.moi_matter AS wt_matter, o.moi_ref_no AS wt_ref_no,
  min(o.moi_balance, -(SELECT sum(mt_amount) FROM Trust_History WHERE mt_matter = o.moi_matter)) AS wt_suggested_transfer
FROM OpenItem o JOIN Matter m ON m.cma_matter = o.moi_matter
WHERE o.moi_balance > 0 AND (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = o.moi_matter) < 0
  AND (@w_action = 'All' OR (@w_action = 'Matter' AND CAST(m.cma_matter AS text) = @w_key)
       OR (@w_action = 'Lawyer' AND m.cma_ppl = @w_key) OR (@w_action = 'WorkUnit' AND m.cma_office = @w_key))
ORDER BY o.moi_matter, o.moi_date, o.moi_ref_no;

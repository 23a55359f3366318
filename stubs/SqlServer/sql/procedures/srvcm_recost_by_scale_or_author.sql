-- Stand-in for the database procedure: the unbilled time and fee costs (cost types other than D and AD) dated between
-- two dates, of an author (w_author) or on matters of a scale (w_scale), that could be re-costed, with the matter's
-- scale and charge type (at most w_max_records; 0 no limit).
-- @w_scale varchar
-- @w_author varchar
-- @w_date_from datetime
-- @w_date_to datetime
-- @w_login_user varchar
-- @w_max_records int = 0
SELECT h.*, m.cma_desc, m.cma_scale, m.cma_chg_type FROM Cost_History h JOIN Matter m ON m.cma_matter = h.mc_matter
WHERE h.mc_tr_type NOT IN ('D', 'AD') AND ifnull(h.mc_bill_flag, '') = '' AND h.mc_date BETWEEN @w_date_from AND @w_date_to
  AND (ifnull(@w_author, '') = '' OR h.mc_ppl = @w_author) AND (ifnull(@w_scale, '') = '' OR m.cma_scale = @w_scale)
  AND (ifnull(@w_author, '') <> '' OR ifnull(@w_scale, '') <> '')
ORDER BY h.mc_date, h.mc_ID
LIMIT CASE WHEN ifnull(@w_max_records, 0) > 0 THEN @w_max_records ELSE -1 END;

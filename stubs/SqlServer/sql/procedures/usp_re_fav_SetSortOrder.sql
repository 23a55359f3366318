-- Stand-in for the database procedure: puts the favourites of resource p_fav_res_no in the order of the
-- comma-separated ids p_fav_ids (the first gets order 1); favourites not listed keep their order.
-- @p_fav_res_no varchar
-- @p_fav_ids varchar
-- @p_userid varchar
WITH RECURSIVE ids(pos, id, rest) AS (
  SELECT 0, NULL, @p_fav_ids || ','
  UNION ALL
  SELECT pos + 1, CAST(substr(rest, 1, instr(rest, ',') - 1) AS integer), substr(rest, instr(rest, ',') + 1)
  FROM ids WHERE rest <> '' AND rest <> ','
)
UPDATE Favourites SET fav_order = (SELECT pos FROM ids WHERE id = fav_id), fav_act_user = @p_userid,
  fav_act_date = strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0'
WHERE fav_res_no = @p_fav_res_no AND fav_id IN (SELECT id FROM ids);

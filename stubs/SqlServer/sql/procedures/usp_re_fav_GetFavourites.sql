-- Stand-in for the database procedure: the favourites of resource p_fav_res_no in their order.
-- @p_fav_res_no varchar
SELECT * FROM Favourites WHERE fav_res_no = @p_fav_res_no ORDER BY fav_order, fav_id;

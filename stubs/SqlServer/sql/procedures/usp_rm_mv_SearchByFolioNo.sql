-- Stand-in for the database procedure: the movements of a folio (item type F), latest first.
-- @p_folio_no int
SELECT * FROM Movements WHERE mv_item_type = 'F' AND mv_item_no = @p_folio_no ORDER BY mv_date_moved DESC, mv_ID DESC;

-- Stand-in for the database procedure: the contents of cabinet p_cab_id as one value: the numbers of the folios
-- it holds (items 'F'), comma-separated in sort order.
-- @p_cab_id int
SELECT group_concat(cabi_file_no, ',') AS cab_folios
FROM (SELECT cabi_file_no FROM Cabinet_Items WHERE cabi_cab_id = @p_cab_id AND cabi_file_ind = 'F' ORDER BY cabi_sort_order, cabi_id);

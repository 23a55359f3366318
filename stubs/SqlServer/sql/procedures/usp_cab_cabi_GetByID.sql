-- Stand-in for the database procedure: one cabinet item (CabinetsDataSet.Cabinet_Items), when the user may see its
-- cabinet (no security level, a level among p_sec_levels, or '$' ones p_userid made).
-- @p_cabi_id int
-- @p_userid varchar
-- @p_sec_levels varchar
SELECT i.cabi_id, i.cabi_act_date, i.cabi_cab_id, i.cabi_file_ind, i.cabi_file_no, i.cabi_sort_order
FROM Cabinet_Items i JOIN Cabinets c ON c.cab_id = i.cabi_cab_id
WHERE i.cabi_id = @p_cabi_id
  AND (ifnull(c.cab_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || c.cab_sec_level || ',') > 0
    OR (c.cab_sec_level = '$' AND upper(c.cab_ins_user) = upper(@p_userid)))
ORDER BY i.cabi_sort_order, i.cabi_id;

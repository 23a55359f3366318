-- Stand-in for the database procedure: the cabinets whose name contains p_cab_name; p_max_records 0 gives all
-- (CabinetsDataSet.Cabinets). Only cabinets the user may see (no security level, a level among p_sec_levels, or '$'
-- ones p_userid made), finalised ones only when p_include_finalised is 'Y'.
-- @p_cab_name varchar
-- @p_max_records int
-- @p_userid varchar
-- @p_sec_levels varchar
-- @p_include_finalised varchar
SELECT c.cab_id, c.cab_act_date, c.cab_file_ind, c.cab_file_no, c.cab_finalised, c.cab_name, c.cab_notes, c.cab_sec_level
FROM Cabinets c
WHERE instr(upper(c.cab_name), upper(@p_cab_name)) > 0
  AND (ifnull(c.cab_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || c.cab_sec_level || ',') > 0
    OR (c.cab_sec_level = '$' AND upper(c.cab_ins_user) = upper(@p_userid)))
  AND (@p_include_finalised IN ('Y', 1) OR ifnull(c.cab_finalised, 'N') <> 'Y')
ORDER BY c.cab_name, c.cab_id
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

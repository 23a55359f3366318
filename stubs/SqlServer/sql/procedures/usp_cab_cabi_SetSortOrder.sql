-- Stand-in for the database procedure: moves one cabinet item to sort position p_cabi_sort_order in section
-- p_cabi_section, as p_userid; error 50000 for an unknown item.
-- @p_cabi_id int
-- @p_cabi_sort_order int
-- @p_cabi_section varchar
-- @p_userid varchar
SELECT 'Cabinet item ' || @p_cabi_id || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Cabinet_Items WHERE cabi_id = @p_cabi_id);
UPDATE Cabinet_Items SET cabi_sort_order = @p_cabi_sort_order, cabi_section = @p_cabi_section, cabi_act_user = @p_userid,
  cabi_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
    ifnull(strftime('%Y-%m-%d %H:%M:%S.000', cabi_act_date, '+1 second'), ''))
WHERE cabi_id = @p_cabi_id;

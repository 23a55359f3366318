-- Stand-in for the database procedure: sets the info type of the folios p_list names (comma-separated) to
-- p_info_type as p_login_user.
-- @p_info_type varchar
-- @p_list varchar
-- @p_login_user varchar
UPDATE Matter_Folios SET mfo_info_type = @p_info_type, mfo_act_user = @p_login_user,
  mfo_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
    ifnull(strftime('%Y-%m-%d %H:%M:%S.000', mfo_act_date, '+1 second'), ''))
WHERE instr(',' || replace(@p_list, ' ', '') || ',', ',' || Folio_No || ',') > 0;

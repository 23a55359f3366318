-- Stand-in for the database procedure: saves one parameter (prompt) of a program or user-defined query
-- (ProgramParameters). The callers send every row with p_action 'Add': a row with an id (p_pp_id > 0) replaces the
-- stored one, a row without (0) is added.
-- @p_action varchar
-- @p_pp_act_date datetime
-- @p_pp_act_user varchar
-- @p_pp_default varchar
-- @p_pp_help varchar
-- @p_pp_id int
-- @p_pp_label varchar
-- @p_pp_options varchar
-- @p_pp_order varchar
-- @p_pp_prg_code varchar
-- @p_pp_token varchar
-- @p_pp_type varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO ProgramParameters (pp_ID, pp_act_date, pp_act_user, pp_default, pp_help, pp_label, pp_options,
  pp_order, pp_prg_code, pp_token, pp_type)
SELECT nullif(@p_pp_id, 0), @now, @p_pp_act_user, @p_pp_default, @p_pp_help, @p_pp_label, @p_pp_options, @p_pp_order,
  @p_pp_prg_code, @p_pp_token, @p_pp_type;

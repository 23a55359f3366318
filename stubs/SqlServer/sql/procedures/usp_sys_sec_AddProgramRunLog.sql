-- Stand-in for the database procedure: records one program run in Program_Run_Log.
-- @p_prl_type varchar
-- @p_prl_prog_code varchar
-- @p_prl_desc varchar
-- @p_prl_sql varchar
-- @p_prl_start_date datetime
-- @p_prl_end_date datetime
-- @p_prl_domain varchar
-- @p_prl_computer_name varchar
-- @p_prl_net_user_name varchar
-- @p_prl_version varchar
-- @p_prl_act_user varchar
INSERT INTO Program_Run_Log (prl_type, prl_prog_code, prl_desc, prl_sql, prl_start_date, prl_end_date, prl_domain,
  prl_computer_name, prl_net_user_name, prl_version, prl_act_user)
VALUES (@p_prl_type, @p_prl_prog_code, @p_prl_desc, @p_prl_sql, @p_prl_start_date, @p_prl_end_date, @p_prl_domain,
  @p_prl_computer_name, @p_prl_net_user_name, @p_prl_version, @p_prl_act_user);

-- Stand-in for the database procedure: saves the three label dimension strings in parameter row 00/LABELS,
-- adding the row the first time.
-- @p_par_details_1 varchar
-- @p_par_details_2 varchar
-- @p_par_details_3 varchar
INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript) VALUES ('00', 'LABELS', 'Label dimensions');
UPDATE Parameters SET par_details_1 = @p_par_details_1, par_details_2 = @p_par_details_2, par_details_3 = @p_par_details_3,
  par_act_date = datetime('now', 'localtime')
WHERE Par_Type = '00' AND Par_Code = 'LABELS';

-- Stand-in for the database procedure: imports a matter's file notes (its folios in Matter_Folios) into its case as
-- documents (ls_Folios, under the same folio numbers), those not imported before, only those in the comma-separated
-- list w_folios when given; returns the imported ones. Error 50000 when the matter is not a case.
-- @w_matter int
-- @w_login_user varchar = ''
-- @w_folios varchar = NULL
SELECT 'Matter ' || @w_matter || ' is not a case.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_MatterCases WHERE lcma_matter = @w_matter);
SELECT ifnull(group_concat(m.Folio_No), '') AS "@w_new" FROM Matter_Folios m
WHERE m.mfo_matter = @w_matter AND ifnull(m.mfo_file_ind, 'M') = 'M'
  AND NOT EXISTS (SELECT 1 FROM ls_Folios l WHERE l.folio_no = m.Folio_No)
  AND (@w_folios IS NULL OR instr(',' || @w_folios || ',', ',' || m.Folio_No || ',') > 0);
INSERT INTO ls_Folios (folio_no, lfo_matter, lfo_date_crt, lfo_description, lfo_discoverable, lfo_ins_user, lfo_location,
  lfo_orig_fol, lfo_privileged, lfo_register, lfo_sec_level, lfo_text_word7, lfo_act_date, lfo_act_user)
SELECT m.Folio_No, @w_matter, m.mfo_date_crt, substr(ifnull(m.mfo_text_word7, ''), 1, 50), m.mfo_discoverable, @w_login_user,
  m.mfo_location, m.mfo_orig_fol, m.mfo_privileged, m.mfo_reg_type, m.mfo_sec_level, m.mfo_text_word7,
  strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @w_login_user
FROM Matter_Folios m WHERE instr(',' || @w_new || ',', ',' || m.Folio_No || ',') > 0;
SELECT folio_no, lfo_date_crt, lfo_description, lfo_location FROM ls_Folios
WHERE instr(',' || @w_new || ',', ',' || folio_no || ',') > 0 ORDER BY folio_no;

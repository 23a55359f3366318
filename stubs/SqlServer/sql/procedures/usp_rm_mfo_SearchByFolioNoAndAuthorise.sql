-- Stand-in for the database procedure: one folio, when p_userid may see it: it has no security level, or it is a
-- '$' one that p_userid wrote (FoliosDataSet.Folios). No update authorisation rules are kept here, so
-- p_evaluate_update_authorisation_rules changes nothing.
-- @p_folio_no int
-- @p_userid varchar
-- @p_evaluate_update_authorisation_rules bit
SELECT f.* FROM vw_Folios f
WHERE f.Folio_No = @p_folio_no
  AND (ifnull(f.mfo_sec_level, '') = '' OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)));

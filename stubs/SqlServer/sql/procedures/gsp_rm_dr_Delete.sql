-- Stand-in for the database procedure: deletes one deed with its parties if its action date is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_dr_act_date datetime
-- @p_dr_act_user varchar
-- @p_dr_rsn int
SELECT 'The deed was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Deeds WHERE dr_RSN = @p_dr_rsn AND dr_act_date = @p_dr_act_date);
DELETE FROM VMatterParty1 WHERE cmp_party_ind = 'D' AND cmp_matter = @p_dr_rsn;
DELETE FROM Deeds WHERE dr_RSN = @p_dr_rsn;

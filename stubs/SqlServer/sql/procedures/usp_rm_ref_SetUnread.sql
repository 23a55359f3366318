-- Stand-in for the database procedure: marks a referral unread (p_unread_flag 1) or read (0) for each resource
-- of p_referral_resources (comma-separated); the referral must exist.
-- @p_referral_id int
-- @p_referral_resources varchar
-- @p_unread_flag bit
-- @p_act_user varchar
SELECT 'There is no file referral ' || ifnull(@p_referral_id, '') || '.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM File_Referrals WHERE ref_id = @p_referral_id);
WITH RECURSIVE split(res, rest) AS (
  SELECT '', ifnull(@p_referral_resources, '') || ','
  UNION ALL SELECT trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM split WHERE rest <> ''
)
INSERT OR IGNORE INTO File_Referrals_Unread (refu_ref_id, refu_res_no)
SELECT @p_referral_id, res FROM split WHERE res <> '' AND @p_unread_flag;
WITH RECURSIVE split(res, rest) AS (
  SELECT '', ifnull(@p_referral_resources, '') || ','
  UNION ALL SELECT trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM split WHERE rest <> ''
)
DELETE FROM File_Referrals_Unread
WHERE refu_ref_id = @p_referral_id AND NOT @p_unread_flag AND refu_res_no IN (SELECT res FROM split WHERE res <> '');

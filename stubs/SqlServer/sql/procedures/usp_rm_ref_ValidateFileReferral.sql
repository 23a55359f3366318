-- Stand-in for the database procedure: whether an item (file indicator and number) may be referred: not when it
-- is referred already (is_valid 'N', the message and that referral's id, indicator and number). Cabinets are not
-- in the stand-in, so an item is never in a referred cabinet.
-- @file_ind varchar
-- @file_no varchar
-- @p_userid varchar
-- @fail_on_item_in_cabinet varchar
-- @is_valid varchar OUTPUT
-- @validation_message varchar OUTPUT
-- @item_is_in_referred_cabinet varchar OUTPUT
-- @existing_referral_id int OUTPUT
-- @existing_referral_file_ind varchar OUTPUT
-- @existing_referral_file_no varchar OUTPUT
SELECT 'Y' AS "@is_valid", '' AS "@validation_message", 'N' AS "@item_is_in_referred_cabinet", -1 AS "@existing_referral_id",
  '' AS "@existing_referral_file_ind", '' AS "@existing_referral_file_no";
SELECT 'N' AS "@is_valid", 'The item is already referred to ' || ifnull(wt_referred_to, '') || '.' AS "@validation_message",
  ref_id AS "@existing_referral_id", ref_file_ind AS "@existing_referral_file_ind", ref_file_no AS "@existing_referral_file_no"
FROM File_Referrals WHERE ref_file_ind = @file_ind AND ref_file_no = @file_no ORDER BY ref_id LIMIT 1;

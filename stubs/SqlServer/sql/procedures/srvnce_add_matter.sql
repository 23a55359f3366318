-- Stand-in for the database procedure: opens a matter for a new-client enquiry (its client, work type from the
-- enquiry's work unit, author as partner, details as description), copies the enquiry's attribute values to
-- it, and records the matter on the enquiry; returns the new matter number (one past the highest). The enquiry
-- must exist, have a client and no matter yet.
-- @p_enq_no int
-- @p_login_user varchar
-- @p_matter int OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Enquiry ' || @p_enq_no || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM NewClient WHERE nce_enq_no = @p_enq_no);
SELECT 'Enquiry ' || @p_enq_no || ' has no client.' AS "@error" FROM NewClient WHERE nce_enq_no = @p_enq_no AND ifnull(nce_client, '') = '';
SELECT 'Enquiry ' || @p_enq_no || ' already has matter ' || nce_matter || '.' AS "@error" FROM NewClient
WHERE nce_enq_no = @p_enq_no AND ifnull(nce_matter, 0) <> 0;
SELECT ifnull(max(cma_matter), 0) + 1 AS "@p_matter" FROM Matter;
INSERT INTO Matter (cma_matter, cma_client, cma_desc, cma_work_typ, cma_partner, cma_date_op, cma_status, cma_act_date, cma_act_user)
SELECT @p_matter, nce_client, substr(ifnull(nullif(nce_details, ''), trim(ifnull(nce_first_names, '') || ' ' || ifnull(nce_surname, ''))), 1, 60),
  nce_work_unit, nce_author, @now, 'O', @now, @p_login_user
FROM NewClient WHERE nce_enq_no = @p_enq_no;
INSERT INTO Matter_Att_Values (ma_act_date, ma_act_user, ma_amount, ma_caf_ID, ma_date, ma_entity, ma_field_id, ma_file_ind, ma_matter, ma_value)
SELECT @now, @p_login_user, ma_amount, ma_caf_ID, ma_date, ma_entity, ma_field_id, 'M', @p_matter, ma_value
FROM Matter_Att_Values WHERE ma_file_ind = 'Q' AND ma_matter = @p_enq_no;
UPDATE NewClient SET nce_matter = @p_matter, nce_act_date = @now, nce_act_user = @p_login_user WHERE nce_enq_no = @p_enq_no;

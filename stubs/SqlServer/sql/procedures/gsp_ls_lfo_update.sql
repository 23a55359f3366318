-- Stand-in for the database procedure: saves one folio. p_action 'Add' inserts it (under the folio_no given), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_lfo_act_user varchar
-- @p_lfo_act_date datetime OUTPUT
-- @p_folio_no int OUTPUT
-- @p_lfo_date_crt datetime
-- @p_lfo_date_end datetime
-- @p_lfo_date_flag varchar(3)
-- @p_lfo_date_recd datetime
-- @p_lfo_description varchar(50)
-- @p_lfo_discoverable varchar(1)
-- @p_lfo_document_no varchar(16)
-- @p_lfo_exhibit_comments varchar(256)
-- @p_lfo_exhibit_no varchar(20)
-- @p_lfo_host_document_no varchar(16)
-- @p_lfo_ins_user varchar(8)
-- @p_lfo_location varchar(30)
-- @p_lfo_matter int
-- @p_lfo_no_pages int
-- @p_lfo_non_paper varchar(1)
-- @p_lfo_orig_fol varchar(1)
-- @p_lfo_our_disc varchar(14)
-- @p_lfo_page int
-- @p_lfo_priv_basis varchar(50)
-- @p_lfo_privileged varchar(1)
-- @p_lfo_register char(1)
-- @p_lfo_in_discovery_list varchar(50)
-- @p_lfo_review_date datetime
-- @p_lfo_reviewed_by varchar(8)
-- @p_lfo_sec_level varchar(2)
-- @p_lfo_source int
-- @p_lfo_text_word7 varchar(2048)
-- @p_lfo_transcript varchar(256)
-- @p_lfo_volume varchar(10)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The folio was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_Folios WHERE folio_no = @p_folio_no AND lfo_act_date = @p_lfo_act_date) AND @p_action = 'Modify';
INSERT INTO ls_Folios (folio_no, lfo_date_crt, lfo_date_end, lfo_date_flag, lfo_date_recd, lfo_description, lfo_discoverable, lfo_document_no, lfo_exhibit_comments, lfo_exhibit_no, lfo_host_document_no, lfo_ins_user, lfo_location, lfo_matter, lfo_no_pages, lfo_non_paper, lfo_orig_fol, lfo_our_disc, lfo_page, lfo_priv_basis, lfo_privileged, lfo_register, lfo_in_discovery_list, lfo_review_date, lfo_reviewed_by, lfo_sec_level, lfo_source, lfo_text_word7, lfo_transcript, lfo_volume, lfo_act_date, lfo_act_user)
SELECT @p_folio_no, @p_lfo_date_crt, @p_lfo_date_end, @p_lfo_date_flag, @p_lfo_date_recd, @p_lfo_description, @p_lfo_discoverable, @p_lfo_document_no, @p_lfo_exhibit_comments, @p_lfo_exhibit_no, @p_lfo_host_document_no, @p_lfo_ins_user, @p_lfo_location, @p_lfo_matter, @p_lfo_no_pages, @p_lfo_non_paper, @p_lfo_orig_fol, @p_lfo_our_disc, @p_lfo_page, @p_lfo_priv_basis, @p_lfo_privileged, @p_lfo_register, @p_lfo_in_discovery_list, @p_lfo_review_date, @p_lfo_reviewed_by, @p_lfo_sec_level, @p_lfo_source, @p_lfo_text_word7, @p_lfo_transcript, @p_lfo_volume, @now, @p_lfo_act_user WHERE @p_action = 'Add';
UPDATE ls_Folios SET lfo_date_crt = @p_lfo_date_crt, lfo_date_end = @p_lfo_date_end, lfo_date_flag = @p_lfo_date_flag, lfo_date_recd = @p_lfo_date_recd, lfo_description = @p_lfo_description, lfo_discoverable = @p_lfo_discoverable, lfo_document_no = @p_lfo_document_no, lfo_exhibit_comments = @p_lfo_exhibit_comments, lfo_exhibit_no = @p_lfo_exhibit_no, lfo_host_document_no = @p_lfo_host_document_no, lfo_ins_user = @p_lfo_ins_user, lfo_location = @p_lfo_location, lfo_matter = @p_lfo_matter, lfo_no_pages = @p_lfo_no_pages, lfo_non_paper = @p_lfo_non_paper, lfo_orig_fol = @p_lfo_orig_fol, lfo_our_disc = @p_lfo_our_disc, lfo_page = @p_lfo_page, lfo_priv_basis = @p_lfo_priv_basis, lfo_privileged = @p_lfo_privileged, lfo_register = @p_lfo_register, lfo_in_discovery_list = @p_lfo_in_discovery_list, lfo_review_date = @p_lfo_review_date, lfo_reviewed_by = @p_lfo_reviewed_by, lfo_sec_level = @p_lfo_sec_level, lfo_source = @p_lfo_source, lfo_text_word7 = @p_lfo_text_word7, lfo_transcript = @p_lfo_transcript, lfo_volume = @p_lfo_volume, lfo_act_date = @now, lfo_act_user = @p_lfo_act_user
WHERE @p_action = 'Modify' AND folio_no = @p_folio_no;
SELECT @now AS "@p_lfo_act_date";

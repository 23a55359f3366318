-- Stand-in for the database procedure: the print data of a matter's file notes (notes register 'X' folios of matter
-- w_file_no) written from w_date_From to w_date_To by author w_res_no (every author when it is empty), oldest first;
-- with w_include_emails 'Y' also the matter's e-mails (folios stored with a mail sent date). Each row carries the
-- matter's description and client, the author's name and w_option (the notes per page) for the layout.
-- @w_file_no int
-- @w_res_no varchar
-- @w_date_From datetime
-- @w_date_To datetime
-- @w_option varchar
-- @w_include_emails varchar
SELECT f.Folio_No AS folio_no, f.mfo_matter AS matter, m.cma_desc AS matter_desc, m.cma_client AS client, c.cm_name AS client_name,
  f.mfo_author AS author, r.re_descript AS author_name, f.mfo_date_crt AS note_date, f.mfo_reg_type AS reg_type, f.mfo_to_from AS to_from,
  f.mfo_text_word7 AS note_text, @w_option AS per_page
FROM Matter_Folios f JOIN Matter m ON m.cma_matter = f.mfo_matter LEFT JOIN Client c ON c.cm_client_no = m.cma_client
  LEFT JOIN Resources r ON r.re_res_no = f.mfo_author
WHERE f.mfo_matter = @w_file_no AND (ifnull(@w_res_no, '') = '' OR f.mfo_author = @w_res_no)
  AND date(f.mfo_date_crt) BETWEEN date(@w_date_From) AND date(@w_date_To)
  AND (f.mfo_reg_type = 'X' OR (@w_include_emails = 'Y'
    AND EXISTS (SELECT 1 FROM Folios_Storage s WHERE s.fs_folio_no = f.Folio_No AND s.fs_mail_sent_on IS NOT NULL)))
ORDER BY f.mfo_date_crt, f.Folio_No;

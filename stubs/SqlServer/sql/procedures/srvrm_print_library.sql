-- Stand-in for the database procedure: the print data of a list of tech library items (w_list, comma-separated
-- item numbers; empty: every item): number, title, author, edition, publisher, place, call number, subject,
-- status.
-- @w_list varchar
SELECT Item_No, tl_desc7, tl_author7, tl_edition, tl_publisher, tl_pub_place, tl_ext_ref, tl_subject7, tl_mat_type, tl_status,
  tl_status_date, tl_store_ind, tl_review_date
FROM Tech_Library
WHERE ifnull(@w_list, '') = '' OR instr(',' || replace(@w_list, ' ', '') || ',', ',' || Item_No || ',') > 0
ORDER BY Item_No;

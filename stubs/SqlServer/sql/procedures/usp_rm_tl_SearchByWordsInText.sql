-- Stand-in for the database procedure: the tech library items holding every word of p_search in the field that
-- p_action names (title, author, subject, contents or remarks; any other value: any of them), at most
-- p_max_records (0: all).
-- @p_action varchar
-- @p_search varchar
-- @p_max_records int
SELECT * FROM Tech_Library
WHERE dbo.fn_rm_has_words(CASE lower(ifnull(@p_action, '')) WHEN 'title' THEN tl_desc7 WHEN 'author' THEN tl_author7
  WHEN 'subject' THEN tl_subject7 WHEN 'contents' THEN tl_contents WHEN 'remarks' THEN tl_remarks7
  ELSE ifnull(tl_desc7, '') || ' ' || ifnull(tl_author7, '') || ' ' || ifnull(tl_subject7, '') || ' ' || ifnull(tl_contents, '') || ' ' || ifnull(tl_remarks7, '') END,
  @p_search)
ORDER BY Item_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: the tech library items holding every word of p_search in the field that
-- p_action names (title, author, subject, contents or remarks; any other value: any of them), at most
-- p_max_records (0: all).
-- @p_action varchar
-- @p_search varchar
-- @p_max_records int
SELECT * FROM Tech_Library
WHERE CASE lower(ifnull(@p_action, ''))
  WHEN 'title' THEN dbo.fn_rm_has_words(tl_desc7, @p_search)
  WHEN 'author' THEN dbo.fn_rm_has_words(tl_author7, @p_search)
  WHEN 'subject' THEN dbo.fn_rm_has_words(tl_subject7, @p_search)
  WHEN 'contents' THEN dbo.fn_rm_has_words(tl_contents, @p_search)
  WHEN 'remarks' THEN dbo.fn_rm_has_words(tl_remarks7, @p_search)
  ELSE dbo.fn_rm_has_words(ifnull(tl_desc7, '') || ' ' || ifnull(tl_author7, '') || ' ' || ifnull(tl_subject7, '') || ' ' || ifnull(tl_contents, '') || ' ' || ifnull(tl_remarks7, ''), @p_search) END
ORDER BY Item_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

-- Stand-in for the database procedure: the search results that match, newest first, at most p_max_records (0
-- for all); each filter left empty ('' or 0, dates NULL) matches any: p_search_name the search method's name,
-- p_provider, p_provider_reference (the provider's reference, e.g. a confirm reference), p_folio_no, p_status,
-- p_matter_id, p_author (the user who searched, or else saved it), p_date_from and p_date_to (the day saved).
-- @p_search_name varchar
-- @p_provider_reference varchar
-- @p_folio_no int
-- @p_status varchar
-- @p_matter_id int
-- @p_author varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_max_records int = 0
-- @p_provider varchar
SELECT * FROM Search_Results
WHERE (COALESCE(@p_search_name, '') = '' OR sr_method_name = @p_search_name)
  AND (COALESCE(@p_provider, '') = '' OR sr_provider = @p_provider)
  AND (COALESCE(@p_provider_reference, '') = '' OR sr_provider_reference = @p_provider_reference)
  AND (COALESCE(@p_folio_no, 0) = 0 OR sr_folio_no = @p_folio_no)
  AND (COALESCE(@p_status, '') = '' OR sr_status = @p_status)
  AND (COALESCE(@p_matter_id, 0) = 0 OR sr_matter_id = @p_matter_id)
  AND (COALESCE(@p_author, '') = '' OR COALESCE(sr_search_user, sr_ins_user) = @p_author)
  AND (@p_date_from IS NULL OR sr_ins_date >= date(@p_date_from))
  AND (@p_date_to IS NULL OR sr_ins_date < date(@p_date_to, '+1 day'))
ORDER BY sr_ins_date DESC, sr_id DESC LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

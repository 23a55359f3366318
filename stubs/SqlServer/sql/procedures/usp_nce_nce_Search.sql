-- Stand-in for the database procedure: new-client enquiries found by one field, p_option naming it: 'N' the
-- enquirer's surname or first names, 'E' enquiry numbers from p_search on, 'C' the client (its number or
-- name), 'S' the status code, 'T' the type code, 'W' the work unit, 'A' the author, 'P' the suburb or post code;
-- any other option looks in the names and details. Text matches from its start ('*' is a wildcard); at most
-- p_max_records, by enquiry number.
-- @p_option varchar
-- @p_search varchar
-- @p_max_records int
SELECT replace(ifnull(@p_search, ''), '*', '%') || '%' AS "@like";
SELECT * FROM VNew_Client_Enquiry
WHERE CASE upper(@p_option)
  WHEN 'N' THEN nce_surname LIKE @like OR nce_first_names LIKE @like
  WHEN 'E' THEN nce_enq_no >= CAST(@p_search AS int)
  WHEN 'C' THEN nce_client LIKE @like OR w_client_name LIKE @like
  WHEN 'S' THEN nce_status = @p_search
  WHEN 'T' THEN nce_type = @p_search
  WHEN 'W' THEN nce_work_unit = @p_search
  WHEN 'A' THEN nce_author = @p_search
  WHEN 'P' THEN nce_suburb LIKE @like OR nce_post_code LIKE @like
  ELSE nce_surname LIKE '%' || @like OR nce_first_names LIKE '%' || @like OR nce_details LIKE '%' || @like END
ORDER BY nce_enq_no LIMIT @p_max_records;

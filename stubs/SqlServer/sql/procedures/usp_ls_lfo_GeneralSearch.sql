-- Stand-in for the database procedure: the general folio search (EvidenceViewDataSet.Evidence). Up to five words or
-- phrases (p_search1..5, blank ones left out with their operator and brackets) are each looked for in a folio's
-- description and text (lfo_text_word7) and joined by p_operator2..5 ('AND' or 'OR', AND binding first) within the
-- brackets p_bracket1..5 ('(') and p_ebracket1..5 (')'); no word matches every folio. Further filters, each left out
-- when blank or null: register p_register, document numbers p_doc_nof to p_doc_not, document date (lfo_date_crt)
-- p_datef to p_datet, exhibit numbers p_exhibitf to p_exhibitt, discovery numbers (ours) p_discoveryf to
-- p_discoveryt, privileged p_privileged ('Y' or 'N'). Folios of matter p_matter, or of every matter when
-- p_across_cases is 'Y' (or true); those of no security level, a level among p_sec_levels (comma-separated) or the
-- private level '$' of folios p_act_user entered. Sorted by the column p_order_by (folio_no, lfo_date_crt,
-- lfo_description, lfo_our_disc, lfo_exhibit_no, else lfo_document_no), descending when p_asc is 'N' or 'DESC';
-- p_max_records 0 gives all. The words' expression is worked out in SQL by reducing its T/F form step by step.
-- @p_bracket1 varchar
-- @p_search1 varchar
-- @p_ebracket1 varchar
-- @p_operator2 varchar
-- @p_bracket2 varchar
-- @p_search2 varchar
-- @p_ebracket2 varchar
-- @p_operator3 varchar
-- @p_bracket3 varchar
-- @p_search3 varchar
-- @p_ebracket3 varchar
-- @p_operator4 varchar
-- @p_bracket4 varchar
-- @p_search4 varchar
-- @p_ebracket4 varchar
-- @p_operator5 varchar
-- @p_bracket5 varchar
-- @p_search5 varchar
-- @p_ebracket5 varchar
-- @p_register varchar
-- @p_doc_nof varchar
-- @p_doc_not varchar
-- @p_datef datetime
-- @p_datet datetime
-- @p_exhibitf varchar
-- @p_exhibitt varchar
-- @p_discoveryf varchar
-- @p_discoveryt varchar
-- @p_privileged varchar
-- @p_order_by varchar
-- @p_asc varchar
-- @p_max_records int
-- @p_sec_levels varchar
-- @p_act_user varchar
-- @p_matter int
-- @p_across_cases varchar = 'N'
WITH RECURSIVE c(folio_no, e, n) AS (
  SELECT f.folio_no, '(' || ltrim(
      CASE WHEN ifnull(@p_search1, '') = '' THEN ''
        ELSE replace(ifnull(@p_bracket1, ''), ' ', '')
          || CASE WHEN f.lfo_description LIKE '%' || @p_search1 || '%' OR f.lfo_text_word7 LIKE '%' || @p_search1 || '%' THEN 'T' ELSE 'F' END
          || replace(ifnull(@p_ebracket1, ''), ' ', '') END
      || CASE WHEN ifnull(@p_search2, '') = '' THEN ''
        ELSE CASE WHEN upper(trim(@p_operator2)) = 'OR' THEN '|' ELSE '&' END || replace(ifnull(@p_bracket2, ''), ' ', '')
          || CASE WHEN f.lfo_description LIKE '%' || @p_search2 || '%' OR f.lfo_text_word7 LIKE '%' || @p_search2 || '%' THEN 'T' ELSE 'F' END
          || replace(ifnull(@p_ebracket2, ''), ' ', '') END
      || CASE WHEN ifnull(@p_search3, '') = '' THEN ''
        ELSE CASE WHEN upper(trim(@p_operator3)) = 'OR' THEN '|' ELSE '&' END || replace(ifnull(@p_bracket3, ''), ' ', '')
          || CASE WHEN f.lfo_description LIKE '%' || @p_search3 || '%' OR f.lfo_text_word7 LIKE '%' || @p_search3 || '%' THEN 'T' ELSE 'F' END
          || replace(ifnull(@p_ebracket3, ''), ' ', '') END
      || CASE WHEN ifnull(@p_search4, '') = '' THEN ''
        ELSE CASE WHEN upper(trim(@p_operator4)) = 'OR' THEN '|' ELSE '&' END || replace(ifnull(@p_bracket4, ''), ' ', '')
          || CASE WHEN f.lfo_description LIKE '%' || @p_search4 || '%' OR f.lfo_text_word7 LIKE '%' || @p_search4 || '%' THEN 'T' ELSE 'F' END
          || replace(ifnull(@p_ebracket4, ''), ' ', '') END
      || CASE WHEN ifnull(@p_search5, '') = '' THEN ''
        ELSE CASE WHEN upper(trim(@p_operator5)) = 'OR' THEN '|' ELSE '&' END || replace(ifnull(@p_bracket5, ''), ' ', '')
          || CASE WHEN f.lfo_description LIKE '%' || @p_search5 || '%' OR f.lfo_text_word7 LIKE '%' || @p_search5 || '%' THEN 'T' ELSE 'F' END
          || replace(ifnull(@p_ebracket5, ''), ' ', '') END, '&|') || ')', 0
  FROM ls_Folios f
  WHERE (f.lfo_matter = @p_matter OR @p_across_cases IN ('Y', 1))
    AND (ifnull(@p_register, '') = '' OR f.lfo_register = @p_register)
    AND (ifnull(@p_doc_nof, '') = '' OR f.lfo_document_no >= @p_doc_nof) AND (ifnull(@p_doc_not, '') = '' OR f.lfo_document_no <= @p_doc_not)
    AND (@p_datef IS NULL OR f.lfo_date_crt >= @p_datef) AND (@p_datet IS NULL OR f.lfo_date_crt <= @p_datet)
    AND (ifnull(@p_exhibitf, '') = '' OR f.lfo_exhibit_no >= @p_exhibitf) AND (ifnull(@p_exhibitt, '') = '' OR f.lfo_exhibit_no <= @p_exhibitt)
    AND (ifnull(@p_discoveryf, '') = '' OR f.lfo_our_disc >= @p_discoveryf) AND (ifnull(@p_discoveryt, '') = '' OR f.lfo_our_disc <= @p_discoveryt)
    AND (ifnull(@p_privileged, '') NOT IN ('Y', 'N') OR ifnull(f.lfo_privileged, 'N') = @p_privileged)
    AND (ifnull(f.lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.lfo_sec_level || ',') > 0
      OR (f.lfo_sec_level = '$' AND upper(f.lfo_ins_user) = upper(@p_act_user)))
  UNION ALL
  SELECT folio_no, CASE WHEN e = '()' THEN 'T' ELSE replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(replace(e, 'T&T', 'T'), 'T&F', 'F'), 'F&T', 'F'), 'F&F', 'F'), '(T)', 'T'), '(F)', 'F'), '(T|T)', '(T)'), '(T|T|', '(T|'), '(T|F)', '(T)'), '(T|F|', '(T|'), '(F|T)', '(T)'), '(F|T|', '(T|'), '(F|F)', '(F)'), '(F|F|', '(F|'), '|T|T)', '|T)'), '|T|T|', '|T|'), '|T|F)', '|T)'), '|T|F|', '|T|'), '|F|T)', '|T)'), '|F|T|', '|T|'), '|F|F)', '|F)'), '|F|F|', '|F|') END, n + 1
  FROM c WHERE length(e) > 1 AND n < 40
)
SELECT f.* FROM ls_Folios f JOIN c ON c.folio_no = f.folio_no AND c.e = 'T'
ORDER BY
  CASE WHEN upper(ifnull(@p_asc, '')) IN ('N', 'DESC') THEN NULL ELSE CASE lower(ifnull(@p_order_by, ''))
    WHEN 'folio_no' THEN f.folio_no WHEN 'lfo_date_crt' THEN f.lfo_date_crt WHEN 'lfo_description' THEN f.lfo_description
    WHEN 'lfo_our_disc' THEN f.lfo_our_disc WHEN 'lfo_exhibit_no' THEN f.lfo_exhibit_no ELSE f.lfo_document_no END END,
  CASE WHEN upper(ifnull(@p_asc, '')) IN ('N', 'DESC') THEN CASE lower(ifnull(@p_order_by, ''))
    WHEN 'folio_no' THEN f.folio_no WHEN 'lfo_date_crt' THEN f.lfo_date_crt WHEN 'lfo_description' THEN f.lfo_description
    WHEN 'lfo_our_disc' THEN f.lfo_our_disc WHEN 'lfo_exhibit_no' THEN f.lfo_exhibit_no ELSE f.lfo_document_no END END DESC,
  f.folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;

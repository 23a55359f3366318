-- Stand-in for the database procedure: numbers the discovery list. A matter's discoverable documents
-- (lfo_discoverable 'Y') among document numbers w_docf to w_doct get, in document number order, our discovery number
-- (lfo_our_disc): w_number with the w_length characters from position w_st_position (1 the first) replaced by a
-- counter, zero-padded, from w_num_start by w_num_inc. w_regen 'Y' numbers them all again, else only those without
-- a number. Each numbered folio gets a new action date.
-- @w_matter_no int
-- @w_docf varchar
-- @w_doct varchar
-- @w_regen varchar
-- @w_number varchar
-- @w_st_position int
-- @w_length int
-- @w_num_start int
-- @w_num_inc int
UPDATE ls_Folios SET lfo_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  lfo_our_disc = (SELECT substr(@w_number, 1, @w_st_position - 1) || printf('%0*d', @w_length, @w_num_start + (n.rn - 1) * @w_num_inc)
      || substr(@w_number, @w_st_position + @w_length)
    FROM (SELECT folio_no, row_number() OVER (ORDER BY lfo_document_no, folio_no) AS rn FROM ls_Folios
          WHERE lfo_matter = @w_matter_no AND lfo_discoverable = 'Y' AND lfo_document_no BETWEEN @w_docf AND @w_doct
            AND (@w_regen = 'Y' OR ifnull(lfo_our_disc, '') = '')) n
    WHERE n.folio_no = ls_Folios.folio_no)
WHERE lfo_matter = @w_matter_no AND lfo_discoverable = 'Y' AND lfo_document_no BETWEEN @w_docf AND @w_doct
  AND (@w_regen = 'Y' OR ifnull(lfo_our_disc, '') = '');

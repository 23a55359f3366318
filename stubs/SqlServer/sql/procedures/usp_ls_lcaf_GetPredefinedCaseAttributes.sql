-- Stand-in for the database procedure: a matter's case attributes on the system's predefined indexed fields (the
-- field ids 009's AttributeIndexDA reads: document type, authors, witnesses, author positions and organisations,
-- addressees, their positions and organisations, parties to an agreement, issues), in display order.
-- @p_lcaf_matter int
SELECT * FROM ls_CaseAttributes
WHERE lcaf_matter = @p_lcaf_matter AND lcaf_field_id IN ('DT', 'FA', 'WI', 'FP', 'FO', 'AA', 'AP', 'AO', 'PA', 'IS')
ORDER BY lcaf_disp_seq, lcaf_id;

-- Stand-in for the database procedure: every form, by number (wpb_id and wpb_brand empty); p_include_invisible
-- 'N' leaves out forms not visible, p_include_brands 'Y' adds each branded variant as a row of its form with
-- its own wpb_id, wpb_brand and template.
-- @p_include_invisible varchar = 'Y'
-- @p_include_brands varchar = 'N'
SELECT wp.*, NULL AS wpb_id, NULL AS wpb_brand FROM Forms wp
WHERE @p_include_invisible = 'Y' OR wp_visible = 'Y'
UNION ALL
SELECT wp_id, wp_form_no, wp_description, COALESCE(wpb_template, wp_template), wp_visible, wp_ins_date, wp_ins_user, wpb_act_date, wpb_act_user, wpb_id, wpb_brand
FROM Forms JOIN Forms_Brand ON wpb_form_no = wp_form_no
WHERE @p_include_brands = 'Y' AND (@p_include_invisible = 'Y' OR wp_visible = 'Y')
ORDER BY wp_form_no, wpb_brand;

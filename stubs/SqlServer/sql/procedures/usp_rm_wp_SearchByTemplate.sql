-- Stand-in for the database procedure: the forms whose template (file name) is p_wp_template, or a branded
-- variant's template is (that variant's wpb_id and wpb_brand in its row); p_include_invisible 'N' leaves out
-- forms not visible.
-- @p_wp_template varchar
-- @p_include_invisible varchar = 'Y'
SELECT wp.*, NULL AS wpb_id, NULL AS wpb_brand FROM Forms wp
WHERE wp_template = @p_wp_template AND (@p_include_invisible = 'Y' OR wp_visible = 'Y')
UNION ALL
SELECT wp_id, wp_form_no, wp_description, wpb_template, wp_visible, wp_ins_date, wp_ins_user, wpb_act_date, wpb_act_user, wpb_id, wpb_brand
FROM Forms JOIN Forms_Brand ON wpb_form_no = wp_form_no
WHERE wpb_template = @p_wp_template AND (@p_include_invisible = 'Y' OR wp_visible = 'Y')
ORDER BY wp_form_no, wpb_brand;

-- Stand-in for the database procedure: the form numbered p_form_no (none if unknown, or not visible while
-- p_include_invisible is 'N'); with a brand p_brand that the form has a variant for, the row carries that
-- variant's wpb_id, wpb_brand and template, else the form's own.
-- @p_form_no varchar
-- @p_brand varchar = ''
-- @p_include_invisible varchar = 'Y'
SELECT wp_id, wp_form_no, wp_description, COALESCE(wpb_template, wp_template) AS wp_template, wp_visible, wp_ins_date, wp_ins_user,
       wp_act_date, wp_act_user, wpb_id, wpb_brand
FROM Forms LEFT JOIN Forms_Brand ON wpb_form_no = wp_form_no AND wpb_brand = @p_brand
WHERE wp_form_no = @p_form_no AND (@p_include_invisible = 'Y' OR wp_visible = 'Y');

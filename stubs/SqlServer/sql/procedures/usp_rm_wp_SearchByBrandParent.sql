-- Stand-in for the database procedure: the branded variants of form p_form_no (their parent), by brand, as
-- rows of that form with each variant's wpb_id, wpb_brand and template.
-- @p_form_no varchar
SELECT wp_id, wp_form_no, wp_description, COALESCE(wpb_template, wp_template) AS wp_template, wp_visible, wp_ins_date, wp_ins_user,
       wpb_act_date AS wp_act_date, wpb_act_user AS wp_act_user, wpb_id, wpb_brand
FROM Forms JOIN Forms_Brand ON wpb_form_no = wp_form_no
WHERE wp_form_no = @p_form_no ORDER BY wpb_brand;

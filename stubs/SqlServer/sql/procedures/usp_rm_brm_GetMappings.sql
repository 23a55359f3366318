-- Stand-in for the database procedure: every brand mapping with its brand's description, by brand and work
-- unit (BrandsDataSet.Mappings).
SELECT brm_id, brm_work_unit, brm_brand_code, br_id, br_description, brm_act_date, brm_act_user
FROM Brands_Mapping LEFT JOIN Brands ON br_brand_code = brm_brand_code
ORDER BY brm_brand_code, brm_work_unit;

-- Stand-in for the database procedure: the amount of p_units of a disbursement code at its rate - the rate of the
-- matter's disbursement component for that code (a service component of base D, MatterComponents) when it has one,
-- else the code's own rate (parameter DC, Par_Num1). With p_override_only only the matter's rate counts. NULL when
-- there is no rate.
-- @p_disb_code varchar
-- @p_units decimal
-- @p_matter_no int
-- @p_amount decimal OUTPUT
-- @p_override_only bit
SELECT round(ifnull(@p_units, 0) * coalesce(
    (SELECT mcc_rate FROM MatterComponents WHERE mcc_matter = @p_matter_no AND mcc_base = 'D' AND mcc_exp_type = @p_disb_code ORDER BY mcc_id DESC LIMIT 1),
    (SELECT Par_Num1 FROM Parameters WHERE Par_Type = 'DC' AND Par_Code = @p_disb_code AND @p_override_only = 0)), 2) AS "@p_amount";

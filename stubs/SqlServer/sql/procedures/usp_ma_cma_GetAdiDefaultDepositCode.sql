-- Stand-in for the database procedure: the default deposit code (method of payment) of the approved deposit
-- institution ADI, kept as its parameter (type AD, the institution's code) in Par_Acct1; no row for an unknown one.
-- @ADI varchar
SELECT Par_Acct1 FROM Parameters WHERE Par_Type = 'AD' AND Par_Code = @ADI;

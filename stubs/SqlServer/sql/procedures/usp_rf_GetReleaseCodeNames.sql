-- Stand-in for the database procedure: the code name and due date of each release (parameters of type RF), by
-- due date.
SELECT Par_Descript, Par_Date FROM Parameters WHERE Par_Type = 'RF' ORDER BY Par_Date, Par_Code;

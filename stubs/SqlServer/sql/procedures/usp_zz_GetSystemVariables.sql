-- Stand-in for the database procedure: the system variables templates may use.
SELECT * FROM ZSysVar ORDER BY zsv_variable;

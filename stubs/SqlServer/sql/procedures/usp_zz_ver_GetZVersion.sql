-- Stand-in for the database procedure: the database's version row(s): the application service, client and schema versions it requires.
SELECT * FROM ZVersion ORDER BY ver_id;

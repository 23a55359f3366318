-- Stand-in for the database procedure: the accounts whose numbers the list ',n1,n2,' names.
-- @AccountNumbers varchar
SELECT * FROM Chart WHERE instr(@AccountNumbers, ',' || gl_acct_no || ',') > 0 ORDER BY gl_acct_no;

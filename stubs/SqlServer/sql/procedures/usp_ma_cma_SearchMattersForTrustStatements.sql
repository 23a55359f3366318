-- Stand-in for the database procedure: the matters due a trust statement (MatterDataSet.MattersForTrustStatements):
-- with a trust ledger opened before p_ledger_opened_before, and closed with no statement since (when
-- p_no_statement_since_matter_close is 'Y'), or with no statement since p_no_statement_since_date and transactions
-- after p_transactions_since_statement_after and after the last statement, or with a zero balance and transactions
-- after p_zero_balance_transactions_after. The ledger does not mark EFT transactions, so p_exclude_eft_only leaves
-- none out. At most p_max_records (0 no limit).
-- @p_no_statement_since_matter_close varchar
-- @p_no_statement_since_date datetime
-- @p_ledger_opened_before datetime
-- @p_zero_balance_transactions_after datetime
-- @p_transactions_since_statement_after datetime
-- @p_exclude_eft_only varchar
-- @p_max_records int = 0
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name AS client_name, m.cma_date_cl, m.cma_trust_stmt_date, t.first_date, t.last_date, t.balance
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client
JOIN (SELECT mt_matter, min(mt_date) AS first_date, max(mt_date) AS last_date, -sum(mt_amount) AS balance FROM Trust_History GROUP BY mt_matter) t
  ON t.mt_matter = m.cma_matter
WHERE t.first_date < @p_ledger_opened_before
  AND ((@p_no_statement_since_matter_close = 'Y' AND m.cma_date_cl IS NOT NULL AND (m.cma_trust_stmt_date IS NULL OR m.cma_trust_stmt_date < m.cma_date_cl))
    OR ((m.cma_trust_stmt_date IS NULL OR m.cma_trust_stmt_date < @p_no_statement_since_date)
        AND EXISTS (SELECT 1 FROM Trust_History x WHERE x.mt_matter = m.cma_matter AND x.mt_date > @p_transactions_since_statement_after
                      AND (m.cma_trust_stmt_date IS NULL OR x.mt_date > m.cma_trust_stmt_date)))
    OR (t.balance = 0 AND t.last_date > @p_zero_balance_transactions_after))
ORDER BY m.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;

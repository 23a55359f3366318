-- Stand-in for the database procedure: relationships matching every filter given (a null filter matches all).
-- @p_cmre_id int = NULL
-- @p_cmre_parent varchar = NULL
-- @p_cmre_child varchar = NULL
-- @p_cmre_reason varchar = NULL
SELECT * FROM RelatedEntities
WHERE (@p_cmre_id IS NULL OR cmre_id = @p_cmre_id) AND (@p_cmre_parent IS NULL OR cmre_parent = @p_cmre_parent)
  AND (@p_cmre_child IS NULL OR cmre_child = @p_cmre_child) AND (@p_cmre_reason IS NULL OR cmre_reason = @p_cmre_reason)
ORDER BY cmre_id;

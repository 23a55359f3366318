-- Stand-in for the database procedure: one new-client enquiry by its enquiry number.
-- @p_enq_no int
SELECT * FROM VNew_Client_Enquiry WHERE nce_enq_no = @p_enq_no;

using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using SolriVex.PracticeManagement.ApplicationService.Payroll;
using SolriVex.PracticeManagement.ApplicationService.Payroll.ATOInterface;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    public class PayrollTests
    {
        private static readonly XNamespace Payer = "http://www.sbr.gov.au/ato/payevnt";
        private static readonly XNamespace Emp = "http://www.sbr.gov.au/ato/payevntemp";

        // Every column empty or zero (dates left null), as the pay event procedure returns them.
        private static T Filled<T>(T row) where T : DataRow
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                if (column.DataType == typeof(string)) row[column] = "";
                else if (column.DataType != typeof(DateTime)) row[column] = Convert.ChangeType(0, column.DataType);
            }
            return row;
        }

        private static PayrollDataSet PayRun(bool layout2020, int updateEventIndicator)
        {
            var ds = new PayrollDataSet();
            var payEvent = Filled(layout2020 ? (DataRow)ds.PayEvent2020.NewPayEvent2020Row() : ds.PayEvent.NewPayEventRow());
            payEvent["AustralianBusinessNumberId"] = "12345678901";
            payEvent["DetailsOrganisationalNameT"] = "Firm";
            payEvent["PostcodeT"] = "2000";
            payEvent["CountryC"] = "au";
            payEvent["PayAsYouGoWithholdingTaxWithheldA"] = 300.50m;
            payEvent["TotalGrossPaymentsWithholdingA"] = 1000.25m;
            payEvent["IntSignatureD"] = new DateTime(2020, 7, 14);
            payEvent["IntStatementAcceptedI"] = "1";
            if (!layout2020) payEvent["Line2T"] = "Level 2";
            payEvent.Table.Rows.Add(payEvent);

            var auditNo = layout2020 ? (DataRow)ds.AuditNo2020.NewAuditNo2020Row() : ds.AuditNo.NewAuditNoRow();
            auditNo["SignatoryId"] = "PAYROLL";
            auditNo["UpdateEventIndicator"] = updateEventIndicator;
            auditNo.Table.Rows.Add(auditNo);

            var emp = Filled(layout2020 ? (DataRow)ds.PayEventEmp2020.NewPayEventEmp2020Row() : ds.PayEventEmp.NewPayEventEmpRow());
            emp["TaxFileNumberId"] = "123456782";
            emp["EmploymentPayrollNumberId"] = "E1";
            emp["FamilyNameT"] = "Smith";
            emp["Line1T"] = "1 High St";
            emp["PayrollEventFinalI"] = "Y";
            emp["GrossA"] = 1000.25m;
            emp["TaxWithheldA"] = 300.50m;
            emp.Table.Rows.Add(emp);
            return ds;
        }

        // The generator's output is a declaration followed by the pay event and employee elements.
        private static XElement Parse(string xml)
        {
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.DoesNotContain("STPDocument", xml);
            return XElement.Parse("<r>" + xml.Substring(xml.IndexOf("?>") + 2) + "</r>");
        }

        [Fact]
        public void PayEvent2018IsWrittenWithPayerTotalsAndTheEmployeesWithholding()
        {
            var generator = STPFactory.CreateMessageXchangeXmlGenerator(STPFactory.STPServiceState.State2018);
            var xml = Parse(generator.GeneratePayEventXml(PayRun(false, 0)));

            var rp = xml.Element(Payer + "PAYEVNT").Element(Payer + "Rp");
            Assert.Equal("12345678901", rp.Element(Payer + "AustralianBusinessNumberId").Value);
            Assert.Equal("Level 2", rp.Element(Payer + "AddressDetailsPostal").Element(Payer + "Line1T").Value);
            var payroll = rp.Element(Payer + "Payroll");
            Assert.Equal("1", payroll.Element(Payer + "InteractionRecordCt").Value);
            Assert.Equal("300.50", payroll.Element(Payer + "IncomeTaxAndRemuneration").Element(Payer + "PayAsYouGoWithholdingTaxWithheldA").Value);
            Assert.Equal("PAYROLL", rp.Element(Payer + "Declaration").Element(Payer + "SignatoryIdentifierT").Value);
            Assert.Equal("true", xml.Element(Payer + "PAYEVNT").Element(Payer + "Int").Element(Payer + "Declaration").Element(Payer + "StatementAcceptedI").Value);

            var payee = xml.Element(Emp + "PAYEVNTEMP").Element(Emp + "Payee");
            Assert.Equal("123456782", payee.Element(Emp + "Identifiers").Element(Emp + "TaxFileNumberId").Value);
            Assert.Null(payee.Element(Emp + "ElectronicContact"));
            var withholding = payee.Element(Emp + "RemunerationIncomeTaxPayAsYouGoWithholding");
            Assert.Equal("true", withholding.Element(Emp + "PayrollPeriod").Element(Emp + "PayrollEventFinalI").Value);
            Assert.Equal("1000.25", withholding.Element(Emp + "IndividualNonBusiness").Element(Emp + "GrossA").Value);
        }

        [Fact]
        public void UpdateEvent2020CarriesNoPayerTotalsAndNestsRemunerationInThePayPeriod()
        {
            var generator = STPFactory.CreateMessageXchangeXmlGenerator(STPFactory.STPServiceState.State2020);
            var ds = PayRun(true, 1);
            // A second row of the same employee gives a second remuneration entry, of its own amounts.
            var second = ds.PayEventEmp2020.NewPayEventEmp2020Row();
            second.ItemArray = ds.PayEventEmp2020[0].ItemArray;
            second.GrossA = 200.10m;
            ds.PayEventEmp2020.Rows.Add(second);
            var xml = Parse(generator.GeneratePayEventXml(ds));

            var rp = xml.Element(Payer + "PAYEVNT").Element(Payer + "Rp");
            Assert.Equal(new[] { "PostcodeT", "CountryC" }, rp.Element(Payer + "AddressDetailsPostal").Elements().Select(e => e.Name.LocalName));
            Assert.Null(rp.Element(Payer + "Payroll").Element(Payer + "IncomeTaxAndRemuneration"));

            var period = xml.Element(Emp + "PAYEVNTEMP").Element(Emp + "Payee").Element(Emp + "PayrollPeriod");
            Assert.Equal("true", period.Element(Emp + "RemunerationPayrollEventFinalI").Value);
            var remuneration = period.Element(Emp + "RemunerationCollection").Element(Emp + "Remuneration");
            Assert.Equal("SAW", remuneration.Element(Emp + "IncomeStreamTypeC").Value);
            Assert.Equal("1000.25", remuneration.Element(Emp + "GrossA").Value);
            Assert.Equal(new[] { "1000.25", "200.10" }, remuneration.Parent.Elements(Emp + "Remuneration").Select(r => r.Element(Emp + "GrossA").Value));
        }

        [Fact]
        public void AmountsKeepADecimalPointUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var ds = PayRun(true, 0);
                ds.PaidLeave2020.AddPaidLeave2020Row("E1", 120.50m, "O");
                var generator = STPFactory.CreateMessageXchangeXmlGenerator(STPFactory.STPServiceState.State2020);
                var remuneration = Parse(generator.GeneratePayEventXml(ds)).Descendants(Emp + "Remuneration").Single();
                Assert.Equal("1000.25", remuneration.Element(Emp + "GrossA").Value);
                Assert.Equal("120.50", remuneration.Descendants(Emp + "PaymentA").Single().Value);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }

    /// <summary>
    /// PayrollManager over the SQL stand-in and the ATO gateway stand-in (stubs/AtoGateway, on a free port, named by the
    /// gateway parameter row PPO/MXCAPI): pay events of STP reports 35001.. sent, and the ATO's answers read back.
    /// </summary>
    [Collection("database")]
    public class PayrollManagerTests : IDisposable
    {
        private readonly SqlServerFixture _db;
        private readonly AtoGateway.StandInServer _gateway = new AtoGateway.StandInServer(0, "I35USER", "I35PASS");

        public PayrollManagerTests(SqlServerFixture db)
        {
            _db = db;
            foreach (var table in new[] { "pp_stp_reports", "pp_stp_payevent", "pp_stp_payevent_emp", "pp_stp_auditno", "pp_stp_paidleave" })
                _db.Execute("DELETE FROM " + table + " WHERE stp_id BETWEEN 35000 AND 35999");
        }

        public void Dispose() => _gateway.Dispose();

        /// <summary>The gateway's settings as the payroll parameters screen keeps them (secrets encrypted).</summary>
        private void Gateway(string service, string password)
        {
            var crypt = new Cryptography();
            var xml = new StringWriter();
            new XmlSerializer(typeof(MXCParameters)).Serialize(xml, new MXCParameters { PasswordEncrypted = crypt.EncryptWithFixedSymmetricKey(password), StpService = service });
            _db.Execute("DELETE FROM Parameters WHERE Par_Type = 'PPO' AND Par_Code = 'MXCAPI'");
            _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, par_details_1, par_details_2, par_details_3, par_details_4, par_details7) VALUES ('PPO', 'MXCAPI', @a, @p, @d, @u, @x)",
                ("@a", _gateway.Url), ("@p", crypt.EncryptWithFixedSymmetricKey("I35PROJECT")), ("@d", crypt.EncryptWithFixedSymmetricKey("I35STORE")),
                ("@u", crypt.EncryptWithFixedSymmetricKey("I35USER")), ("@x", xml.ToString()));
        }

        /// <summary>An STP report waiting to be sent, with its payer and one employee a tax file number.</summary>
        private void Report(int id, params string[] taxFileNumbers)
        {
            _db.Execute("INSERT INTO pp_stp_reports (stp_id, stp_status) VALUES (@id, 'NotSent')", ("@id", id));
            _db.Execute("INSERT INTO pp_stp_payevent (stp_id, AustralianBusinessNumberId, DetailsOrganisationalNameT, PostcodeT, CountryC, PayAsYouGoWithholdingTaxWithheldA, " +
                "TotalGrossPaymentsWithholdingA, IntSignatureD, IntStatementAcceptedI) VALUES (@id, '51824753556', 'Firm', '2000', 'au', 300.50, 2000.50, '2024-07-14 00:00:00.000', '1')", ("@id", id));
            for (int i = 0; i < taxFileNumbers.Length; i++)
                _db.Execute("INSERT INTO pp_stp_payevent_emp (stp_id, TaxFileNumberId, EmploymentPayrollNumberId, FamilyNameT, Line1T, PayrollEventFinalI, GrossA, TaxWithheldA, " +
                    "EmploymentBasisCode, TaxTreatmentC) VALUES (@id, @tfn, @no, 'Smith', '1 High St', 'N', @gross, @withheld, 'F', 'RT')", ("@id", id), ("@tfn", taxFileNumbers[i]), ("@no", "I35E" + i),
                    ("@gross", i == 0 ? 1850.00m : 1275.40m), ("@withheld", i == 0 ? 300.00m : 145.55m));
            _db.Execute("INSERT INTO pp_stp_auditno (stp_id, SignatoryId, UpdateEventIndicator) VALUES (@id, 'PAYROLL', 0)", ("@id", id));
            _db.Execute("INSERT INTO pp_stp_paidleave (stp_id, EmpNo, PaymentA, TypeC) VALUES (@id, 'I35E0', 120, 'O')", ("@id", id));
        }

        private string[] Status(int id)
        {
            using (var conn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand("SELECT stp_status, stp_conversation_id, stp_response FROM pp_stp_reports WHERE stp_id = @id", conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    return new[] { reader.GetString(0), reader[1] as string, reader[2] as string };
                }
            }
        }

        [Fact]
        public void Pay_events_are_generated_and_sent_through_the_gateway()
        {
            Gateway(STPFactory.PAYEVNT2020, "I35PASS");
            Report(35001, "123456782", "876543210");
            new PayrollManager().GenerateAndSendSTPSubmissions();

            var sent = Status(35001);
            Assert.Equal("WaitingForATOResponse", sent[0]);
            var message = _gateway.Submissions["I35PROJECT/" + sent[1]];
            Assert.Equal(new[] { "PAYEVNT2020", "51824753556" }, new[] { message.Service, message.ABN });
            var leave = XElement.Parse("<r>" + message.Message.Substring(message.Message.IndexOf("?>") + 2) + "</r>").Descendants().First(e => e.Name.LocalName == "PaidLeaveCollection");
            Assert.Equal("120", leave.Descendants().First(e => e.Name.LocalName == "PaymentA").Value);

            Gateway(STPFactory.PAYEVNT2018, "wrong");
            Report(35002, "123456782");
            new PayrollManager().GenerateAndSendSTPSubmissions();
            var refused = Status(35002);
            Assert.Equal("SendingFailed", refused[0]);
            Assert.Contains("credentials were refused", refused[2]);
        }

        [Fact]
        public void The_atos_answers_are_fetched_and_recorded_against_their_reports()
        {
            Gateway(STPFactory.PAYEVNT2020, "I35PASS");
            Report(35011, "123456782", "123456782");
            Report(35012, "123456782", "123456789");
            new PayrollManager().GenerateAndSendSTPSubmissions();
            _db.Execute("INSERT INTO pp_stp_reports (stp_id, stp_status, stp_status_date, stp_conversation_id) VALUES (35013, 'WaitingForATOResponse', strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'), 'I35-never-sent')");

            new PayrollManager().FetchSTPResponses();

            var accepted = Status(35011);
            Assert.Equal("Success", accepted[0]);
            Assert.Contains("2 payees, gross 3125.40, withheld 445.55", accepted[2]);
            var rejected = Status(35012);
            Assert.Equal("ErrorReportedByATO", rejected[0]);
            Assert.Contains("The tax file number of payee I35E1 is not valid.", rejected[2]);
            Assert.Equal("WaitingForATOResponse", Status(35013)[0]);
        }
    }
}

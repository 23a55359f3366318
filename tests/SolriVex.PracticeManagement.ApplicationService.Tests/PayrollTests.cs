using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using SolriVex.PracticeManagement.ApplicationService.Payroll;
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
            var xml = Parse(generator.GeneratePayEventXml(PayRun(true, 1)));

            var rp = xml.Element(Payer + "PAYEVNT").Element(Payer + "Rp");
            Assert.Equal(new[] { "PostcodeT", "CountryC" }, rp.Element(Payer + "AddressDetailsPostal").Elements().Select(e => e.Name.LocalName));
            Assert.Null(rp.Element(Payer + "Payroll").Element(Payer + "IncomeTaxAndRemuneration"));

            var period = xml.Element(Emp + "PAYEVNTEMP").Element(Emp + "Payee").Element(Emp + "PayrollPeriod");
            Assert.Equal("true", period.Element(Emp + "RemunerationPayrollEventFinalI").Value);
            var remuneration = period.Element(Emp + "RemunerationCollection").Element(Emp + "Remuneration");
            Assert.Equal("SAW", remuneration.Element(Emp + "IncomeStreamTypeC").Value);
            Assert.Equal("1000.25", remuneration.Element(Emp + "GrossA").Value);
        }
    }
}

/*
 * Writes an employee's employment dates as a tns:EmployerConditions element in the payevntemp
 * namespace; the 2020 form also writes basis, cessation, tax-treatment and tax-offset values. The
 * abstract base holds the two dates and setters that do nothing, so a caller can set the 2020-only
 * values without knowing which version it holds. On an EmployerConditions2018 those calls are
 * ignored. Each version overrides WriteXml and leaves out any optional child that is empty.
 * ReadXml throws, so these types can be written but not read back.
 */
using SolriVex.Common.ExtensionMethods;
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    [Serializable()]
    [XmlInclude(typeof(EmployerConditions2018))]
    [XmlInclude(typeof(EmployerConditions2020))]
    public abstract class EmployerConditions : IXmlSerializable
    {
        /// <summary>
        /// A date left at its default, 0001-01-01, is omitted by both writers, because they skip
        /// any value whose Year is 1.
        /// </summary>
        public DateTime EmploymentStartD;

        public DateTime EmploymentEndD;

        /// <summary>
        /// Prefix and namespace used by the 2020 writer; the 2018 writer spells out the same two
        /// values inline.
        /// </summary>
        private readonly string Tns = "tns";

        private readonly string EmpNameSpace = "http://www.sbr.gov.au/ato/payevntemp";

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Writes nothing; only the nested version classes produce output.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }

        /// <summary>
        /// Does nothing here and in EmployerConditions2018; only EmployerConditions2020 stores the
        /// value.
        /// </summary>
        public virtual void SetEmploymentBasisCode(string value)
        {

        }

        public virtual void SetCessationTypeCode(String value)
        {

        }

        public virtual void SetTaxOffsetClaimTotalA(decimal value)
        {

        }

        public virtual void SetTaxTreatmentCode(string taxTreatmentC)
        {

        }

        public class EmployerConditions2018 : EmployerConditions
        {
            public override void WriteXml(System.Xml.XmlWriter writer)
            {
                writer.WriteStartElement("tns", "EmployerConditions", "http://www.sbr.gov.au/ato/payevntemp");
                if (EmploymentStartD.Year != 1)
                    writer.WriteElementString("tns", "EmploymentStartD", "http://www.sbr.gov.au/ato/payevntemp", EmploymentStartD.ToString("yyyy-MM-dd"));
                
                if (EmploymentEndD.Year != 1)
                    writer.WriteElementString("tns", "EmploymentEndD", "http://www.sbr.gov.au/ato/payevntemp", EmploymentEndD.ToString("yyyy-MM-dd"));
                
                writer.WriteEndElement();
            }
        }

        public class EmployerConditions2020 : EmployerConditions
        {
            public string EmploymentBasisCode;

            public string TaxTreatmentC;

            public string CessationTypeC;

            public decimal TaxOffsetClaimTotalA;

            public override void SetEmploymentBasisCode(string value)
            {
                EmploymentBasisCode = value;
            }

            public override void SetCessationTypeCode(string value)
            {
                CessationTypeC = value;
            }

            public override void SetTaxOffsetClaimTotalA(decimal value)
            {
                TaxOffsetClaimTotalA = value;
            }

            public override void SetTaxTreatmentCode(string value)
            {
                TaxTreatmentC = value;
            }

            public override void WriteXml(XmlWriter writer)
            {
                // Children are written in call order: start date, end date, basis, cessation, tax
                // treatment, then offset.
                writer.WriteStartElement(Tns, "EmployerConditions", EmpNameSpace);

                if (EmploymentStartD.Year != 1)
                    writer.WriteElementString(Tns, "EmploymentStartD", EmpNameSpace, EmploymentStartD.ToString("yyyy-MM-dd"));

                if (EmploymentEndD.Year != 1)
                    writer.WriteElementString(Tns, "EmploymentEndD", EmpNameSpace, EmploymentEndD.ToString("yyyy-MM-dd"));

                // The basis code is written under the element name PaymentBasisC, not
                // EmploymentBasisCode. A null or empty code, here and in the two checks below,
                // leaves its element out.
                if (EmploymentBasisCode.IsNotNullOrEmpty())
                    writer.WriteElementString(Tns, "PaymentBasisC", EmpNameSpace, EmploymentBasisCode);
                
                if (CessationTypeC.IsNotNullOrEmpty())
                    writer.WriteElementString(Tns, "CessationTypeC", EmpNameSpace, CessationTypeC);

                if (TaxTreatmentC.IsNotNullOrEmpty())
                    writer.WriteElementString(Tns, "TaxTreatmentC", EmpNameSpace, TaxTreatmentC);

                // A zero or negative offset is omitted. A value of 12.345 is rounded to 12.34 and
                // written with a period as the decimal separator.
                if (TaxOffsetClaimTotalA > 0)
                    writer.WriteElementString(Tns, "TaxOffsetClaimTotalA", EmpNameSpace, Decimal.Round(TaxOffsetClaimTotalA, 2).ToString(CultureInfo.InvariantCulture));
                
                writer.WriteEndElement();
            }
        }
    }
}
